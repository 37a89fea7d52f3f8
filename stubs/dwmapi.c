/* Stand-in for Windows's dwmapi.dll, built as libdwmapi.so beside the exe (Mono's P/Invoke finds
   dwmapi.dll under that name). DwmGetWindowAttribute answers nonzero ("no answer"), so KyForm keeps
   the window's plain Bounds. */
int DwmGetWindowAttribute(void *hwnd, int attr, void *rect, int size) { return 1; }
