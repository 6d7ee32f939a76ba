/*
 * Reports whether an object's runtime type has a public property with the given name, and returns
 * false on any exception, such as a null object.
 */
using System;

public static class Extensions
{
    public static bool HasProperty(this object objectToCheck, string propertyName)
    {
        try
        {
            Type type = objectToCheck.GetType();
            return type.GetProperty(propertyName) != null;
        }
        catch
        {
            return false;
        }
    }
}
