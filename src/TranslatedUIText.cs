/*
 * A UI Text whose text setter and Start pass the string through the translate extension unless
 * forceDisableTranslation is set; rawText bypasses translation.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 618

//Class inherits from the Unity.UI.Text but over-rides the .text functionality
[AddComponentMenu("UI/Translated Text")]
public class TranslatedUIText : Text
{
	public bool forceDisableTranslation = false;
	
    public override string text { get { return base.text; }
		set
		{
            if (forceDisableTranslation)
                base.text = value;
            else
			    base.text = value.translate ();
		}
	}

	[HideInInspector]
	public string rawText {
		get { return base.text; }
		set { base.text = value; }
	}

	protected override void Start()
	{
		base.Start();

        // Translates text already present at Start, such as a value set in the editor.
        if(forceDisableTranslation)
            base.text = this.text;
        else
		    base.text = this.text.translate ();
	}
}
