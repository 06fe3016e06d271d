/* Stand-in for Windows' user32 ShowWindow, which Linux lacks: the form is already shown by Form.Show(),
   so this only answers as the real call does for a window that was visible. Built as libUser32.so
   beside ConsumidorIASWS.exe, where Mono looks for "User32". */
int ShowWindow(int hwnd, int nCmdShow)
{
    return 1;
}
