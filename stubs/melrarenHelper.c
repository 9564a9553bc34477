/* Stand-in for the maker's native helper, melrarenHelper.dll, which cannot be had: only the
 * GetColor that the Theme menu and the overlay's text-colour button call. Built by
 * MeldaRaAdaptive.csproj with MinGW-w64. */
#include <windows.h>
#include <commdlg.h>

/* Sets the dialog's title, which ChooseColor has no field for; the caller's UTF-16 title rides
 * in lCustData. */
static UINT_PTR CALLBACK TitleHook(HWND dialog, UINT message, WPARAM wParam, LPARAM lParam)
{
    if (message == WM_INITDIALOG)
    {
        const CHOOSECOLORW *chooser = (const CHOOSECOLORW *)lParam;
        if (chooser->lCustData)
            SetWindowTextW(dialog, (LPCWSTR)chooser->lCustData);
    }
    return 0;
}

/* Shows Windows' colour dialog, full and on color (0x00BBGGRR), owned by owner and titled by
 * title (UTF-16 bytes). Returns the chosen colour, or color when the dialog is cancelled. */
__declspec(dllexport) int GetColor(HWND owner, int color, const BYTE *title)
{
    static COLORREF customColors[16];
    CHOOSECOLORW chooser = { 0 };
    chooser.lStructSize = sizeof(chooser);
    chooser.hwndOwner = owner;
    chooser.rgbResult = (COLORREF)color;
    chooser.lpCustColors = customColors;
    chooser.Flags = CC_FULLOPEN | CC_RGBINIT | CC_ENABLEHOOK;
    chooser.lCustData = (LPARAM)title;
    chooser.lpfnHook = TitleHook;
    return ChooseColorW(&chooser) ? (int)chooser.rgbResult : color;
}
