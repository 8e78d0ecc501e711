/*
 * Checks the caller end to end and piece by piece. One test runs the built executable and reads
 * its output. The others drive the form, the message filter and the text helpers directly on a
 * heap owner record.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace APMCaller.Tests
{
    public unsafe class JobTests
    {
        /// <summary>
        /// Sets up the owner with a count of 1, matching the entry point, so each test's final
        /// release frees it.
        /// </summary>
        private static TLSOwner* NewOwner()
        {
            TLSOwner* pLSOwner = (TLSOwner*)Module1.malloc((uint)sizeof(TLSOwner));
            *pLSOwner = new TLSOwner();
            Module1.LSOwnerAddRef(pLSOwner);
            return pLSOwner;
        }

        [Fact]
        public void CallPrintsEachArgumentAndEnds()
        {
            // The quoted pair reaches the program as the single argument "beta gamma".
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "APMCaller.exe") + "\" alpha \"beta gamma\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(30000));
                // Each argument is expected on a line of its own, in order.
                Assert.Equal("alpha\nbeta gamma\n", p.StandardOutput.ReadToEnd());
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void CloseOnlyWhileExecuting()
        {
            TLSOwner* pLSOwner = NewOwner();
            TfrmDoCaller frm = new TfrmDoCaller(pLSOwner, null);
            Assert.True(frm.LSInitializeComponent());
            Assert.NotEqual(IntPtr.Zero, frm.Handle);
            frm.Close();
            // While nothing is executing, Close leaves the form open and undisposed.
            Assert.False(frm.IsDisposed);
            Assert.Equal(0, pLSOwner->btnExecuted);
            pLSOwner->bExecuting = 1;
            pLSOwner->btnInitialAbort = 1;
            // Once executing with btnInitialAbort set, Close marks the run executed and clears the
            // abort flag.
            frm.Close();
            Assert.Equal(1, pLSOwner->btnExecuted);
            Assert.Equal(0, pLSOwner->btnInitialAbort);
            Module1.LSOwnerRelease(pLSOwner);
        }

        [Fact]
        public void FilterTakesShowNormalAndHoldsOwner()
        {
            TLSOwner* pLSOwner = NewOwner();
            TfrmDoCaller frm = new TfrmDoCaller(pLSOwner, null);
            Assert.True(frm.LSInitializeComponent());
            LSPreMessage pLSPreMessage = new LSPreMessage(pLSOwner, frm);
            // The form adds no reference, so the 2 here is the filter's reference plus the one
            // from setup.
            Assert.Equal(2, pLSOwner->iRefCount);
            Message m = Message.Create(frm.Handle, 2035, IntPtr.Zero, IntPtr.Zero);
            // The filter consumes message 2035 and passes 2036 on.
            Assert.True(pLSPreMessage.PreFilterMessage(ref m));
            m.Msg = 2036;
            Assert.False(pLSPreMessage.PreFilterMessage(ref m));
            pLSPreMessage.Dispose();
            Assert.Equal(1, pLSOwner->iRefCount);
            Module1.LSOwnerRelease(pLSOwner);
        }

        [Fact]
        public void TextIsCutToLength()
        {
            TfrmDoCaller frm = new TfrmDoCaller(null, null);
            IntPtr psz = Marshal.StringToHGlobalAnsi("abcdef");
            // Both overloads keep only the first len characters and return null for a zero length
            // or a null source.
            Assert.Equal("abc", frm.LSSetTextWithLen((sbyte*)psz, 3));
            Assert.Equal("abcdef", frm.LSSetTextWithLen((sbyte*)psz, 10));
            Assert.Null(frm.LSSetTextWithLen((sbyte*)psz, 0));
            Assert.Null(frm.LSSetTextWithLen((sbyte*)null, 3));
            Marshal.FreeHGlobal(psz);
            Assert.Equal("abc", frm.LSSetTextWithLen("abcdef", 3));
            Assert.Equal("abcdef", frm.LSSetTextWithLen("abcdef", 10));
            Assert.Null(frm.LSSetTextWithLen("abcdef", 0));
            Assert.Null(frm.LSSetTextWithLen((string)null, 3));
        }
    }
}
