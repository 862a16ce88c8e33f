/*
 * Builds a Windows Forms setup window that finds blender.exe, asks for consent, and runs a bundled
 * Node script with that path, streaming the script's output into a read-only log. Blender
 * discovery runs once before the window opens. The setup button checks its preconditions, disables
 * the inputs, runs the child process on a worker thread, then re-enables the inputs. While the
 * setup button is disabled, the window refuses to close.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

class Setup {
  [STAThread]
  static void Main(string[] args) {
    Application.EnableVisualStyles();
    // Both bundled files are resolved against this folder, and it is also the child process's
    // working directory.
    string root = AppDomain.CurrentDomain.BaseDirectory;
    var form = new Form { Text = "Blender Studio Setup - Cybeza.4X", ClientSize = new Size(680, 560), StartPosition = FormStartPosition.CenterScreen };
    var heading = new Label { Text = "Connect your local Blender to ChatGPT desktop\nRequires Windows 64-bit, Blender, and ChatGPT desktop with local MCP servers.\nSave your work and close Blender before setting up. No administrator access needed.", Left = 20, Top = 18, Width = 640, Height = 66 };
    var label = new Label { Text = "Blender executable (blender.exe)", Left = 20, Top = 92, Width = 600 };
    var input = new TextBox { Left = 20, Top = 118, Width = 530 };
    var browse = new Button { Text = "Browse...", Left = 560, Top = 116, Width = 100 };
    var consent = new CheckBox { Text = "Allow the local bridge to run Blender Python with my user permissions.", Left = 20, Top = 156, Width = 640, Height = 30 };
    var install = new Button { Text = "Set up ChatGPT", Left = 20, Top = 195, Width = 185, Height = 38 };
    var open = new Button { Text = "Open Blender", Left = 220, Top = 195, Width = 150, Height = 38 };
    var log = new TextBox { Left = 20, Top = 248, Width = 640, Height = 285, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
    form.Controls.AddRange(new Control[] { heading, label, input, browse, consent, install, open, log });
    // The setup button is disabled only while the setup run is in progress, so its state serves as
    // the busy flag here.
    form.FormClosing += delegate(object s, FormClosingEventArgs e) { if (!install.Enabled) { e.Cancel = true; MessageBox.Show("Setup is still running. Please wait for it to finish before closing this window."); } };
    // Process output events fire on background threads, so each line is marshalled to the UI
    // thread. Lines that arrive after the form is disposed are dropped.
    Action<string> append = delegate(string s) { if (!form.IsDisposed) form.BeginInvoke((Action)(() => { log.AppendText(s + Environment.NewLine); })); };
    string[] searchRoots = { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) };
    // Each blender.exe found overwrites the previous one, so the last match wins: the x86 folder
    // beats Program Files, and later subfolders beat earlier ones. If nothing is found, the box
    // stays empty.
    foreach (string programs in searchRoots) {
      string blenderFolder = Path.Combine(programs, "Blender Foundation");
      if (!Directory.Exists(blenderFolder)) continue;
      foreach (string folder in Directory.GetDirectories(blenderFolder)) {
        string candidate = Path.Combine(folder, "blender.exe");
        if (File.Exists(candidate)) input.Text = candidate;
      }
    }
    browse.Click += delegate { using (var dialog = new OpenFileDialog { Filter = "Blender executable|blender.exe", Title = "Choose Blender" }) if (dialog.ShowDialog() == DialogResult.OK) input.Text = dialog.FileName; };
    open.Click += delegate {
      try {
        if (!File.Exists(input.Text)) throw new Exception("Choose Blender first.");
        Process.Start(new ProcessStartInfo(input.Text) { UseShellExecute = true });
      } catch (Exception ex) { MessageBox.Show(ex.Message); }
    };
    install.Click += async delegate {
      if (!consent.Checked) { MessageBox.Show("Review and accept the Blender permissions to continue."); return; }
      // GetProcessesByName matches the process name without the .exe extension, so any running
      // Blender instance blocks setup.
      if (Process.GetProcessesByName("blender").Length > 0) { MessageBox.Show("Save your Blender work, close Blender, and click setup again."); return; }
      string node = Path.Combine(root, "runtime", "node.exe");
      string helper = Path.Combine(root, "dist", "installer.mjs");
      string blender = input.Text;
      if (!File.Exists(node) || !File.Exists(helper)) { MessageBox.Show("Extract the entire downloaded ZIP before opening setup. Keep all its folders together."); return; }
      if (!File.Exists(blender)) { MessageBox.Show("Choose your blender.exe using Browse."); return; }
      install.Enabled = false; browse.Enabled = false; open.Enabled = false; input.Enabled = false; consent.Enabled = false;
      try {
        // Waiting for exit on a pool thread keeps the window responsive while output streams in
        // through append.
        int status = await Task.Run<int>(delegate() {
          using (var process = new Process()) {
            // Both paths are wrapped in quotes so that spaces in folder names do not split the
            // arguments.
            process.StartInfo = new ProcessStartInfo(node, "\"" + helper + "\" --blender \"" + blender + "\"") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = root };
            process.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) append(e.Data); };
            process.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) append(e.Data); };
            process.Start(); process.BeginOutputReadLine(); process.BeginErrorReadLine();
            process.WaitForExit();
            return process.ExitCode;
          }
        });
        // After the await, execution is back on the UI thread, so the log is written directly. An
        // exit code of 0 counts as success, and any other code shows the retry message.
        log.AppendText(status == 0 ? "\r\nReady for the connection check above.\r\n" : "\r\nSetup needs attention. Read the message above and try again.\r\n");
      } catch (Exception ex) {
        log.AppendText(ex.Message + "\r\n");
      } finally {
        // Runs even when starting the process throws, so the window can always be closed
        // afterwards.
        install.Enabled = true; browse.Enabled = true; open.Enabled = true; input.Enabled = true; consent.Enabled = true;
      }
    };
    // Eight is the number of controls added by AddRange. In test mode the window is never shown.
    if (Array.IndexOf(args, "--self-test") >= 0) { if (form.Controls.Count != 8) Environment.Exit(1); }
    else Application.Run(form);
  }
}
