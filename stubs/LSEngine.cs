// Stand-in for the LS engine behind Module1.isa, which is not part of this program:
// it marks the owner executing, prints each argument on a line of its own and tells the caller window that it is done.
using System;
using System.Windows.Forms;

namespace APMCaller
{
    public static unsafe partial class Module1
    {
        public static bool isa(TLSOwner* pLSOwner, HWND__* hWnd, TLSStringList* pLSArgList, uint dwFlag, bool bRegAccessAdm, bool iIsTray, int i1, int i2, int i3, int i4, int i5)
        {
            if (pLSOwner != null)
            {
                pLSOwner->bExecuting = 1;
            }
            for (int i = 0; pLSArgList != null && i < pLSArgList->iCount; i++)
            {
                Console.WriteLine(new string(pLSArgList->ppStrings[i]));
            }
            Message m = Message.Create((IntPtr)hWnd, 0x8000, IntPtr.Zero, IntPtr.Zero);
            Control.FromHandle((IntPtr)hWnd).WindowTarget.OnMessage(ref m);
            return pLSArgList != null && pLSArgList->iCount > 0;
        }
    }
}
