namespace ZalbeRio.SmartRead.Utils
{
	/// <summary>
	/// A method that ControlInvoker calls on the thread that owns the control.
	/// </summary>
	public delegate void MethodCallInvoker(object[] arguments);
}
