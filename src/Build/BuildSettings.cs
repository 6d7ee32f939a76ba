/*
 * Holds compile-time build constants: a production flag and an integer app version.
 */
namespace Build
{
    public class BuildSettings
    {
        public const bool ProductionBuild = true;
        public const int AppVersion = 10101;
    }
}
