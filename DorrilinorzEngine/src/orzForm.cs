/*
 * Hosts the Engine in a window and runs a non-blocking message pump for a caller's loop. The
 * constructor registers the engine in the form's component container, so disposing the form
 * disposes it too. WndProc swallows the Alt-key menu, the screensaver and monitor power-off.
 * ProcessMessage returns true when the queue is empty, and false when the form is gone or WM_QUIT
 * arrives.
 */
using System;
using System.Windows.Forms;

namespace Dorrilin.orzEngine
{
  public class orzForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// These are the Win32 message IDs that ProcessMessage checks. WM_QUIT stops the pump, and the
    /// four keyboard messages are offered to PreProcessMessage.
    /// </summary>
    private const int WM_QUIT = 0x0012;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_CHAR = 0x0102;
    private const int WM_SYSKEYDOWN = 0x0104;
    private const int WM_SYSCHAR = 0x0106;

    private System.ComponentModel.IContainer components;

    private Engine _engine;

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="PeekMessage")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern int PeekMessage(out Win32MSG Message, IntPtr windowHandle, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="TranslateMessage")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern int TranslateMessage(ref Win32MSG Message);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="DispatchMessage")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern int DispatchMessage(ref Win32MSG Message);

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(orzForm));
      this.components = new System.ComponentModel.Container();
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(292, 273);
      this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
      this.Name = "orzForm";
      this.Text = "HISTORICA";
      this.ResumeLayout(false);
    }

    public orzForm(Engine engine)
    {
      _engine = engine;
      InitializeComponent();
      // Adding the engine here means components.Dispose in Dispose also disposes it.
      this.components.Add(_engine, "orzEngine");
      // The form paints everything itself and skips background erasing. ResizeRedraw off means a
      // resize does not invalidate the whole client area.
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.ResizeRedraw, false);
      this.UpdateStyles();
    }

    protected override void WndProc(ref Message m)
    {
      switch (m.Msg)
      {
        case 274: /* WM_SYSCOMMAND */
          // The system uses the low four bits of wParam, so they are cleared first. For example,
          // 0xF102 & 0xFFF0 gives 0xF100.
          switch (m.WParam.ToInt64() & 0xFFF0) // mask out the last 4 digit
          {
            case 0xF100: /* SC_KEYMENU */
              // Returning with a zero result skips default handling, so Alt or F10 does not open
              // the window menu.
              m.Result = System.IntPtr.Zero;
              return;

            case 0xF140: /* SC_SCREENSAVE */
            case 0xF170: /* SC_MONITORPOWER */
              m.Result = System.IntPtr.Zero;
              return;
          }
          break;
      }
      base.WndProc (ref m);
    }

    /// <summary>
    /// Drains the thread's pending messages, for any of its windows, without blocking. Returns
    /// false once the form is gone or WM_QUIT arrives, true when the queue is empty.
    /// </summary>
    public bool ProcessMessage()
    {
      while (true)
      {
        // Checked on every pass because a dispatched message can destroy the form.
        if (!Created)
        {
          return false;
        }
        Win32MSG msg = new Win32MSG();
        // A null handle and 0,0 filters take any message for any window of this thread. The final
        // 1 removes the message from the queue.
        int r = PeekMessage(out msg, IntPtr.Zero, 0, 0, 1);
        if (r < 0) throw new Exception();
        if (r == 0) return true;
        switch (msg.Message)
        {
          case WM_QUIT: return false;
          case WM_KEYDOWN:
          case WM_CHAR:
          case WM_SYSKEYDOWN:
          case WM_SYSCHAR:
            var m = Message.Create(msg.WindowHandle, msg.Message, msg.WParam, msg.LParam);
            // Keyboard messages go through WinForms key preprocessing first. If it consumes one,
            // it is not translated or dispatched.
            if (PreProcessMessage(ref m)) continue;
            break;
        }
        // TranslateMessage produces character messages from key-down messages before dispatch.
        TranslateMessage(ref msg);
        DispatchMessage(ref msg);
      }
    }
  }
}
