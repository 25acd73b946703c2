using System;
using System.Collections;
using System.Windows.Forms;

namespace ZalbeRio.SmartRead.Utils
{
	/// <summary>
	/// Helper for invoking methods on Controls from background threads.
	/// </summary>
	public class ControlInvoker
	{
		#region Internal support class
		/// <summary>
		/// One queued call: the delegate and the arguments it gets.
		/// </summary>
		private class MethodCall
		{
			public MethodCallInvoker invoker;
			public object[] arguments;
			public MethodCall(MethodCallInvoker invoker, object[] arguments)
			{
				this.invoker = invoker;
				this.arguments = arguments;
			}
		}
		#endregion

		#region Fields
		private Control control;
		/// <summary>
		/// Synchronized because background threads enqueue while the control's thread dequeues.
		/// </summary>
		private Queue argumentInvokeList = Queue.Synchronized(new Queue());
		#endregion

		#region Constructor
		/// <summary>
		/// Creates a control invoker that will invoke on the given control.
		/// </summary>
		public ControlInvoker(Control control)
		{
			this.control = control;
		}
		#endregion

		#region API methods
		/// <summary>
		/// Instructs the invoker to call the given method on the control it is associated with.
		/// 
		/// The method call will be executed by the thread that owns the control, when
		/// it pumps its message loop.
		/// </summary>
		/// <param name="invoker">A delegate to a method to invoke.</param>
		/// <param name="arguments">The arguments to give to the method. May be null or an empty array if no arguments.</param>
		public void Invoke(MethodCallInvoker invoker, params object[] arguments)
		{
			try 
			{
				argumentInvokeList.Enqueue(new MethodCall(invoker, arguments));
				// Control.Invoke waits until ControlInvoke has run on the control's thread; each
				// call queued here is matched by one dequeue there.
				control.Invoke(new EventHandler(ControlInvoke));
			}
			catch (Exception)
			{
			}
		}
		#endregion

		private void ControlInvoke(object sender, EventArgs e)
		{
			try 
			{
				MethodCall invocation = (MethodCall)argumentInvokeList.Dequeue();
				// Exceptions from the delegate stop here and never reach the caller of Invoke.
				invocation.invoker(invocation.arguments);
			}
			catch (Exception)
			{
			}
		}
	}
}
