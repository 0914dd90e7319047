// Stands in for the NGUI library: UIInput, a text field shown through a label. Typed text arrives
// through OnInput: each character passes the validator, a backspace deletes, a return submits.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);
	public delegate void OnSubmit(string inputString);

	public UILabel label;
	public int maxChars = 0;
	public Validator validator;
	public OnSubmit onSubmit;

	string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			mText = (value == null) ? "" : value;
			if (label != null) label.text = mText;
		}
	}

	void OnInput(string input)
	{
		if (!enabled) return;
		string result = mText;
		for (int i = 0; i < input.Length; ++i)
		{
			char c = input[i];
			if (c == '\b')
			{
				if (result.Length > 0) result = result.Substring(0, result.Length - 1);
			}
			else if (c == '\r' || c == '\n')
			{
				text = result;
				if (onSubmit != null) onSubmit(mText);
				return;
			}
			else if (maxChars <= 0 || result.Length < maxChars)
			{
				if (validator != null) c = validator(result, c);
				if (c != '\0') result += c;
			}
		}
		text = result;
	}
}
