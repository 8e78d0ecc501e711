/*
 * Hosts a borderless form whose job is to hand its window handle to the native Module1.isa routine
 * and to close itself on request. When the form is shown, its opacity drops to zero and a 50 ms
 * timer starts. That timer's single tick hides the form, stores the handle in the shared owner
 * structure and calls isa with the argument list. A private message arriving in WndProc starts a
 * 500 ms close timer. FormClosing then lets the close go ahead only while the owner's bExecuting
 * flag is set, and updates the owner's flags when it does.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace APMCaller
{
    public unsafe partial class TfrmDoCaller : Form
    {
        private Timer tmrClose;

        private IContainer components;

        private Label lblLoading;

        private Timer tmrStartUp;

        private Color m_BackColor;

        private Brush m_BrushColor;

        private TLSUserConfig* m_pLSUserConfig;

        private TLSTools* m_pLSTools;

        private TZenritorTools* m_pZenritorTools;

        private _SYSTEMTIME* m_pCurrentTime;

        private sbyte* m_pSSOCaption;

        private TLSStringList* pLSArgList;

        private bool m_bInitSSOTray;

        private uint m_dwAccessID;

        private bool m_bStartUpTimer;

        private bool m_bFreeOLE;

        private bool m_bRegAccessHig;

        private bool m_bRegAccessAdm;

        private HWND__* m_hWndParent;

        private TLSStringList* m_pLSArgList;

        private bool m_bGlobalAbort;

        private TLSErrHandler* m_pLSErrHandler;

        private TLSOwner* m_pLSOwner;

        public TfrmDoCaller(TLSOwner* pLSOwner, TLSStringList* pLSArgList)
        {
            m_pLSOwner = pLSOwner;
            m_pLSArgList = pLSArgList;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TfrmDoCaller));
            this.components = new Container();
            this.tmrStartUp = new Timer(this.components);
            this.tmrClose = new Timer(this.components);
            this.lblLoading = new Label();
            base.SuspendLayout();
            this.tmrStartUp.Interval = 50;
            this.tmrStartUp.Tick += new EventHandler(this.tmrStartUp_Tick);
            this.tmrClose.Interval = 500;
            this.tmrClose.Tick += new EventHandler(this.tmrClose_Tick);
            this.lblLoading.BackColor = Color.Transparent;
            resources.ApplyResources(this.lblLoading, "lblLoading");
            this.lblLoading.Name = "lblLoading";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            Controls.Add(this.lblLoading);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.None;
            Name = "TfrmDoCaller";
            ShowInTaskbar = false;
            Load += new EventHandler(this.TfrmDoCaller_Load);
            Paint += new PaintEventHandler(this.TfrmDoCaller_Paint);
            Shown += new EventHandler(this.TfrmDoCaller_Shown);
            FormClosing += new FormClosingEventHandler(this.TfrmDoCaller_FormClosing);
            base.ResumeLayout(false);
        }

        protected override unsafe void WndProc(ref Message m)
        {
            if (!OnMsgApp(m))
            {
                base.WndProc(ref m);
            }
        }

        private bool OnMsgApp(Message m)
        {
            bool r = false;
            // Message 0x8000 is handled here and kept from the default window procedure; the close
            // itself is deferred to the tmrClose tick.
            if (m.Msg == 0x8000)
            {
                r = true;
                tmrClose.Start();
            }
            return r;
        }

        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        public bool DoShowNormal()
        {
            bool r = true;
            return r;
        }

        public unsafe string LSSetTextWithLen(sbyte* pStr, int iMaxLen)
        {
            string r = null;
            // A null pointer or a zero limit yields null rather than an empty string.
            if (pStr != null && iMaxLen != 0)
            {
                // Copying into a heap buffer keeps truncation from writing into the caller's
                // string; for "abcdef" and iMaxLen 3, byte 3 becomes the terminator and the result
                // is "abc".
                sbyte* str = (sbyte*)Module1.malloc(Module1.strlen(pStr) + 1u);
                if (str != null)
                {
                    Module1.strcpy(str, pStr);
                    if ((int)Module1.strlen(str) > iMaxLen)
                    {
                        str[iMaxLen] = 0;
                    }
                    r = new string(str);
                    Module1.free(str);
                }
            }
            return r;
        }

        public unsafe string LSSetTextWithLen(string pStr, int iMaxLen)
        {
            string r = null;
            if (pStr != null && iMaxLen != 0)
            {
                sbyte* psz = (sbyte*)Marshal.StringToHGlobalAnsi(pStr);
                if (psz != null)
                {
                    if ((int)Module1.strlen(psz) > iMaxLen)
                    {
                        psz[iMaxLen] = 0;
                    }
                    r = new string(psz);
                }
                // The ANSI copy is freed whether or not it was truncated.
                Marshal.FreeHGlobal((IntPtr)psz);
            }
            return r;
        }

        /// <summary>
        /// The attribute lets the catch block also see corrupted-state exceptions, so a failing
        /// InitializeComponent is reported as false.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public bool LSInitializeComponent()
        {
            bool r = true;
            try
            {
                InitializeComponent();
            }
            catch
            {
                r = false;
            }
            return r;
        }

        private unsafe void TfrmDoCaller_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_pLSOwner != null)
            {
                // With an owner present, closing is allowed only when bExecuting is nonzero;
                // without an owner, the incoming Cancel value is left as it is.
                if (m_pLSOwner->bExecuting != 0)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            if (!e.Cancel)
            {
                if (m_pLSOwner != null && m_pLSOwner->btnInitialAbort != 0)
                {
                    m_pLSOwner->btnInitialAbort = 0;
                }
                if (m_pLSOwner != null && m_pLSOwner->btnExecuted == 0)
                {
                    m_pLSOwner->btnExecuted = 1;
                }
                // Once the close goes ahead, the owner's abort flag has been cleared and its
                // executed flag set, and hWndTrigger is replaced with m_hWndParent.
                if (m_pLSOwner != null)
                {
                    m_pLSOwner->hWndTrigger = (int)m_hWndParent;
                }
            }
        }

        private void TfrmDoCaller_Shown(object sender, EventArgs e)
        {
            // Zero opacity keeps the form from appearing on screen before the startup tick hides
            // it.
            Opacity = 0.0;
            tmrStartUp.Enabled = true;
        }

        private unsafe void tmrStartUp_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes it fire once, so isa is called a single time.
            tmrStartUp.Enabled = false;
            Visible = false;
            bool iIsTray;
            uint dwFlag;
            iIsTray = true;
            dwFlag = 1u;
            if (m_pLSOwner != null)
            {
                // The owner receives this form's handle before isa runs; FormClosing overwrites it
                // later.
                m_pLSOwner->hWndTrigger = (int)Handle.ToPointer();
            }
            Module1.isa(m_pLSOwner, (HWND__*)Handle.ToPointer(), m_pLSArgList, dwFlag, m_bRegAccessAdm, iIsTray, 0, 0, 0, 0, 0);
        }

        private void tmrClose_Tick(object sender, EventArgs e)
        {
            tmrClose.Stop();
            Close();
        }

        private void CallerTray_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void TfrmDoCaller_Paint(object sender, PaintEventArgs e)
        {
        }

        private void TfrmDoCaller_Load(object sender, EventArgs e)
        {
            BackColor = m_BackColor;
            // Using the back colour as TransparencyKey makes every pixel of that colour
            // see-through.
            TransparencyKey = BackColor;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    // The finally block makes sure the base form is disposed even if disposing the
                    // components throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
