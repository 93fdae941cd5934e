/*
 * Enumerations shared by the keyboard and message-box code: layouts, on-screen button kinds,
 * message-box button sets, and identifiers for mouse buttons, triggers and thumbsticks.
 */
namespace XNAKeyboard
{
    public enum KeyboardType
    {
        Alphabet,
        AlphabetCaps,
        Symbols,
    }

    public enum KeyboardButtonType
    {
        Key,
        Toggle,
        Bar,
    }

	public enum MessageBoxButtons
	{
		OK,
		AcceptCancel,
		None
	}

	#region Input

	public enum MouseButtons
	{
		LeftButton,
		MiddleButton,
		RightButton,
		XButton1,
		XButton2
	}

	public enum PadTriggers
	{
		Left,
		Right
	}

	public enum PadThumbsticks
	{
		Left,
		Right
	}

	#endregion
}
