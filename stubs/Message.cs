// Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.Message: only what KeyFilter reads.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public struct Message
	{
		public int Msg;
		public IntPtr WParam;
	}
}
