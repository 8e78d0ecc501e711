/*
 * Builds the shared owner record with a count of 1 and turns the command-line arguments into ANSI
 * strings for the caller form. If the form initializes, it runs the message loop with a filter
 * installed, then drops its own reference to the owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace APMCaller
{
    internal static unsafe class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            TLSOwner* pLSOwner = (TLSOwner*)Module1.malloc((uint)sizeof(TLSOwner));
            *pLSOwner = new TLSOwner();
            Module1.LSOwnerAddRef(pLSOwner);
            // The array lives in Main's stack frame, so the list pointer given to the form stays
            // valid only until Main returns, which is after the message loop.
            sbyte** ppArgs = stackalloc sbyte*[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                ppArgs[i] = (sbyte*)Marshal.StringToHGlobalAnsi(args[i]);
            }
            TLSStringList lsArgList = new TLSStringList();
            lsArgList.iCount = args.Length;
            lsArgList.ppStrings = ppArgs;
            TfrmDoCaller frm = new TfrmDoCaller(pLSOwner, &lsArgList);
            // On failure Main exits without starting the message loop.
            if (!frm.LSInitializeComponent())
            {
                return;
            }
            // The filter holds its own reference on the owner and returns it on Dispose. The
            // release after the block therefore takes the count from 1 to 0 and frees the owner.
            using (LSPreMessage pLSPreMessage = new LSPreMessage(pLSOwner, frm))
            {
                Application.AddMessageFilter(pLSPreMessage);
                Application.Run(frm);
                Application.RemoveMessageFilter(pLSPreMessage);
            }
            Module1.LSOwnerRelease(pLSOwner);
        }
    }
}
