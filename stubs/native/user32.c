/* Stand-in for Windows' user32.dll: the message pump calls of orzForm.cs, with an always empty queue. */
int PeekMessage(void *msg, void *hwnd, int filterMin, int filterMax, int remove) { return 0; }
int TranslateMessage(void *msg) { return 0; }
int DispatchMessage(void *msg) { return 0; }
