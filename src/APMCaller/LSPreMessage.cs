/*
 * Catches one application-wide window message and passes it on to the caller form. For its whole
 * lifetime it holds a counted reference on the shared owner structure. The constructor takes that
 * reference through Module1.LSOwnerAddRef, and Dispose gives it back through LSOwnerRelease.
 */
using System;
using System.Windows.Forms;

namespace APMCaller
{
    public unsafe class LSPreMessage : IMessageFilter, IDisposable
    {
        private TLSOwner* m_pLSOwner;

        private TfrmDoCaller m_pOwner;

        public unsafe LSPreMessage(TLSOwner* pLSOwner, TfrmDoCaller pOwner)
        {
            m_pLSOwner = pLSOwner;
            if (m_pLSOwner != null)
            {
                Module1.LSOwnerAddRef(m_pLSOwner);
            }
            m_pOwner = pOwner;
        }

        private void ReleaseOwner()
        {
            if (m_pLSOwner != null)
            {
                Module1.LSOwnerRelease(m_pLSOwner);
            }
            // Nulling the pointer after release makes a second call to ReleaseOwner do nothing.
            m_pLSOwner = null;
        }

        public virtual bool PreFilterMessage(ref Message m)
        {
            bool r = false;
            // Returning true consumes this message so it is not dispatched further; every other
            // message passes through untouched.
            if (m.Msg == 2035)
            {
                r = true;
                m_pOwner.DoShowNormal();
            }
            return r;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseOwner();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
