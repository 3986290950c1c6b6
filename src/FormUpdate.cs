/*
 * Replaces the executable beside this updater with a freshly downloaded copy, then starts it and
 * exits. Loading the form runs update_program, which downloads to tmp_file, moves exe_file aside
 * to bak_file, and moves the download into place, restoring the backup if that last move fails.
 * Each failure can lead to OpenLink, which opens the download page and falls back to launching a
 * browser directly.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace vki_update
{
    /// <summary>
    /// Summary description for FormUpdate.
    /// </summary>
    public class FormUpdate : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label_info;

		/// <summary>
		/// Both link_file and link_down are appended to this base, so it must keep its trailing
		/// slash.
		/// </summary>
		private string config_server = "http://www.updates.example/";
		private string link_file = "vkinfinity.exe";
		private string link_down = "register.php";
		private string exe_file = "vkinfinity.exe";
		private string bak_file = "vkinfinity.bak.exe";
		private string tmp_file = "vkinfinity.tmp.exe";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FormUpdate()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void FormUpdate_Load(object sender, System.EventArgs e)
        {
			update_program();
		}

		private void update_program()
		{
			// StartupPath carries no trailing separator, so one is added here before every file
			// name.
			string dir_exe = Application.StartupPath + "\\";
			try 
			{
				// Downloading into tmp_file first leaves exe_file untouched if the download
				// throws.
				using(WebClient wcDownload = new WebClient())
					wcDownload.DownloadFile(config_server + link_file, dir_exe + tmp_file);

				// File.Move throws when the destination exists, so a stale backup is deleted
				// first.
				if(File.Exists(dir_exe + bak_file))
					File.Delete(dir_exe + bak_file);

				if(File.Exists(dir_exe + exe_file))
					File.Move(dir_exe + exe_file, dir_exe + bak_file);

				// If the new copy cannot be moved into place, the backup is moved back so exe_file
				// exists again, and the rethrow sends the error to the outer message.
				try
				{
					File.Move(dir_exe + tmp_file, dir_exe + exe_file);
				}
				catch
				{
					if(File.Exists(dir_exe + bak_file))
						File.Move(dir_exe + bak_file, dir_exe + exe_file);
					throw;
				}
			}
			catch(Exception ex) 
			{
				if(MessageBox.Show("Ошибка загрузки новой версии программы:" + "\n" + ex.Message + "\n\nПерейти на страницу скачивания программы?", "ОШИБКА", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					OpenLink(config_server + link_down);
				}
			}

			// Runs whatever exe_file is present, so after a failed download the previous version
			// starts.
			try 
			{
				Process.Start(dir_exe + exe_file);
			}
			catch(Exception ex) 
			{
				if(MessageBox.Show("Ошибка запуска новой версии программы:" + "\n" + ex.Message + "\n\nПерейти на страницу скачивания программы?", "ОШИБКА", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					OpenLink(config_server + link_down);
				}
			}

			// Reached on every path.
			Application.Exit();
		}

        /// <summary>
        /// Starting a URL directly relies on the shell's file association for it.
        /// </summary>
        public void OpenLink(string sUrl) 
		{
            try
            {
                Process.Start(sUrl);
            }
            catch(System.Exception ex) 
			{
                // 1155: no program is associated with the address
                if (ex.GetType().ToString() != "System.ComponentModel.Win32Exception" || ((Win32Exception)ex).NativeErrorCode == 1155) 
				{
                    // Only reached for exceptions other than Win32Exception, or for that code;
                    // other Win32 failures end silently.
                    try 
					{
                        ProcessStartInfo info = new ProcessStartInfo("IExplore.exe", sUrl);
                        Process.Start(info);
                    } 
					catch (System.Exception)
                    {
						MessageBox.Show("Запустить обозреватель, к сожалению, не удалось." + "\n\n" + "Откройте страницу ручным способом:" + "\n" + sUrl, "ОШИБКА");
                    }
                }
            }
        }
		
		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components is released only on explicit disposal, not from a finalizer.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
		this.label_info = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// label_info
		// 
		this.label_info.AutoSize = true;
		this.label_info.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
		this.label_info.Location = new System.Drawing.Point(32, 25);
		this.label_info.Name = "label_info";
		this.label_info.Size = new System.Drawing.Size(267, 15);
		this.label_info.TabIndex = 0;
		this.label_info.Text = "Загрузка новой версии VKInfinity.exe ...";
		// 
		// FormUpdate
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(314, 70);
		this.Controls.Add(this.label_info);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.Name = "FormUpdate";
		this.Text = "Form1";
		this.Load += new System.EventHandler(this.FormUpdate_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
        }
        #endregion
    }
}
