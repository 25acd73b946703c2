/* Stand-in for the phone's coredll.dll, built by stubs/device into \Windows\coredll.dll:
   the two calls that Dialogs.Activate makes. This stand-in has no window capture to report,
   so no window is brought to the foreground. */
void *GetCapture(void)
{
	return 0;
}

int SetForegroundWindow(void *hwnd)
{
	return hwnd != 0;
}
