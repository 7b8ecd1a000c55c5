/*
 * Checks a config file (*.cfg) against a connected validator or against a second reference file
 * and, when allowed, uploads the config to the validator. Both verify and upload build a variable
 * table from the file with a PatchGenerator. Its per-item events drive the progress bar, the list
 * box and the counter, and Application.DoEvents lets the Stop button set StopProcessing while a
 * run is in progress. ManageVerButton enables or disables every control based on whether a map
 * file exists and on the mode. In externally controlled mode the path comes from the constructor,
 * verification starts on Shown, and the outcome becomes the DialogResult before the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using MSCPLComms;

namespace SolriNor
{
	/// <summary>
	/// Summary description for ConfigVerifyForm.
	/// </summary>
	public class ConfigVerifyForm : GenericSaveForm.GenericSavForm
	{
		private System.Windows.Forms.Label label_select;
		private System.Windows.Forms.TextBox textBox_path;
		private System.Windows.Forms.Button button_browse;
		private System.Windows.Forms.Button button_verify;
		private System.Windows.Forms.ListBox listBox_result;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button button_stop;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_stat;
		private System.Windows.Forms.Button button_upload;
		/// <summary>
		/// Obtained in the Load handler, so the browse, FileOk and TextChanged handlers depend on
		/// Load having run first.
		/// </summary>
		private ConfigVerifyHolder _SettingsHolder;
		private UniverSerialPort _UPort;
		private PatchWizard.PatchGenerator pGen;
		/// <summary>
		/// Counts progress events during a run; each run resets it to 0 and the status text reports
		/// it on success.
		/// </summary>
		private int VarsCnt = -1;
		private string _ConfigPath = null;
		/// <summary>
		/// Stays true unless the constructor's marker-file check passes, and while true the Upload
		/// button is hidden.
		/// </summary>
		private bool VerifyOnly = true;
		private System.IO.StreamReader sr;

		/// <summary>
		/// Set only when reference-file comparison lists differences, so the form waits before
		/// closing in external mode.
		/// </summary>
		private bool VerificationFailed;
		/// <summary>
		/// When non-null, verification compares the config against this file instead of reading the
		/// validator.
		/// </summary>
		private string _Dummy375_Config_File;
		/// <summary>
		/// Decides where the path comes from, whether inputs stay enabled and whether verification
		/// runs and closes automatically.
		/// </summary>
		private VerifierMode _VerifierMode;
		#region Dispose
		protected override void  Dispose( bool disposing )
        {
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

		#endregion

		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label_select = new System.Windows.Forms.Label();
            this.textBox_path = new System.Windows.Forms.TextBox();
            this.button_browse = new System.Windows.Forms.Button();
            this.button_verify = new System.Windows.Forms.Button();
            this.listBox_result = new System.Windows.Forms.ListBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button_stop = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_stat = new System.Windows.Forms.ToolStripStatusLabel();
            this.button_upload = new System.Windows.Forms.Button();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_select
            // 
            this.label_select.AutoSize = true;
            this.label_select.Location = new System.Drawing.Point(164, 3);
            this.label_select.Name = "label_select";
            this.label_select.Size = new System.Drawing.Size(106, 13);
            this.label_select.TabIndex = 0;
            this.label_select.Text = "Select QL Config File";
            // 
            // textBox_path
            // 
            this.textBox_path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_path.Location = new System.Drawing.Point(12, 19);
            this.textBox_path.Name = "textBox_path";
            this.textBox_path.Size = new System.Drawing.Size(293, 20);
            this.textBox_path.TabIndex = 1;
            this.textBox_path.TextChanged += new System.EventHandler(this.textBox_path_TextChanged);
            // 
            // button_browse
            // 
            this.button_browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_browse.Location = new System.Drawing.Point(320, 17);
            this.button_browse.Name = "button_browse";
            this.button_browse.Size = new System.Drawing.Size(41, 23);
            this.button_browse.TabIndex = 2;
            this.button_browse.Text = "...";
            this.button_browse.UseVisualStyleBackColor = true;
            this.button_browse.Click += new System.EventHandler(this.button_browse_Click);
            // 
            // button_verify
            // 
            this.button_verify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_verify.Location = new System.Drawing.Point(315, 45);
            this.button_verify.Name = "button_verify";
            this.button_verify.Size = new System.Drawing.Size(50, 23);
            this.button_verify.TabIndex = 3;
            this.button_verify.Text = "Verify";
            this.button_verify.UseVisualStyleBackColor = true;
            this.button_verify.Click += new System.EventHandler(this.button_verify_Click);
            // 
            // listBox_result
            // 
            this.listBox_result.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox_result.FormattingEnabled = true;
            this.listBox_result.Location = new System.Drawing.Point(12, 45);
            this.listBox_result.Name = "listBox_result";
            this.listBox_result.Size = new System.Drawing.Size(293, 56);
            this.listBox_result.TabIndex = 4;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.RestoreDirectory = true;
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(12, 114);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(293, 12);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 5;
            // 
            // button_stop
            // 
            this.button_stop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_stop.Enabled = false;
            this.button_stop.Location = new System.Drawing.Point(315, 103);
            this.button_stop.Name = "button_stop";
            this.button_stop.Size = new System.Drawing.Size(50, 23);
            this.button_stop.TabIndex = 6;
            this.button_stop.Text = "Stop";
            this.button_stop.UseVisualStyleBackColor = true;
            this.button_stop.Click += new System.EventHandler(this.button_stop_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_stat});
            this.statusStrip1.Location = new System.Drawing.Point(0, 134);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(373, 22);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel_stat
            // 
            this.toolStripStatusLabel_stat.Name = "toolStripStatusLabel_stat";
            this.toolStripStatusLabel_stat.Size = new System.Drawing.Size(38, 17);
            this.toolStripStatusLabel_stat.Text = "Ready";
            // 
            // button_upload
            // 
            this.button_upload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_upload.Enabled = false;
            this.button_upload.Location = new System.Drawing.Point(315, 74);
            this.button_upload.Name = "button_upload";
            this.button_upload.Size = new System.Drawing.Size(50, 23);
            this.button_upload.TabIndex = 8;
            this.button_upload.Text = "Upload";
            this.button_upload.UseVisualStyleBackColor = true;
            this.button_upload.Click += new System.EventHandler(this.button_upload_Click);
            // 
            // ConfigVerifyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 156);
            this.Controls.Add(this.button_upload);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.button_stop);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.listBox_result);
            this.Controls.Add(this.button_verify);
            this.Controls.Add(this.button_browse);
            this.Controls.Add(this.textBox_path);
            this.Controls.Add(this.label_select);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(381, 182);
            this.Name = "ConfigVerifyForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "  Config Operations";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.ConfigVerifyForm_Shown);
            this.Activated += new System.EventHandler(this.ConfigVerifyForm_Activated);
            this.Load += new System.EventHandler(this.ConfigVerifyForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Reference config used by button_verify_Click; null means the config is compared against
		/// the validator itself.
		/// </summary>
		public string Dummy375_Config_File
		{
			get { return _Dummy375_Config_File; }
			set { _Dummy375_Config_File = value; }
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Interactive mode: the path is restored from saved settings in Load and the user drives
		/// every operation.
		/// </summary>
		public ConfigVerifyForm(string XmlFile, UniverSerialPort UPort):base(XmlFile)
		{
			_VerifierMode = VerifierMode.controlled_internally;

			_UPort = UPort;
			InitializeComponent();

			//check verification only
			try
			{
				// A relative path, so it resolves against the current working directory; if the
				// file is missing, the exception is swallowed and VerifyOnly stays true.
				sr = new System.IO.StreamReader(@"tprtn.zgm");
				string tt=null;
				if (sr!=null)
				{
					tt = sr.ReadLine();
					sr.Close();
				}

				// Only an exact match of the first line turns on upload.
				if (tt!=null && tt == "848HTIOIOV564344373dnnd3393938749")
					VerifyOnly = false;
				
			}
			catch
			{
			}
		}
		/// <summary>
		/// External mode. ConfigPath may hold "reference|config": for example "a.cfg|b.cfg" gives
		/// reference "a.cfg" and path "b.cfg"; without a '|' the whole string is the path. A null
		/// ConfigPath throws on Split.
		/// </summary>
		public ConfigVerifyForm(string XmlFile, UniverSerialPort UPort, string ConfigPath):base(XmlFile)
		{
			_VerifierMode = VerifierMode.controlled_externally;

			_Dummy375_Config_File = null;
			string[] ar = ConfigPath.Split(new char[] { '|' });
			if (ar != null && ar.Length > 1)
			{
				_ConfigPath = ar[1].Trim();
				_Dummy375_Config_File = ar[0].Trim();
			}
			else
				_ConfigPath = ConfigPath;

			_UPort = UPort;
			InitializeComponent();
		}

		public ConfigVerifyForm()
		{
			_VerifierMode = VerifierMode.controlled_internally;

			InitializeComponent();
		}

		/// <summary>
		/// If the user cancels, FileOk does not fire and the path is left unchanged.
		/// </summary>
		private void button_browse_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.Filter = "Config files (*.cfg)|*.cfg";
			openFileDialog1.FileName = _SettingsHolder.LastConfigPath;

			openFileDialog1.ShowDialog();
			ManageVerButton(true);

		}

		/// <summary>
		/// Queries the device and accepts only product code MS3 or QL3 with a numeric software
		/// revision of at least 375. For example, "380" passes and "374" fails; a non-numeric
		/// revision makes Int32.Parse throw.
		/// </summary>
		private bool CheckIfSupported()
		{
			Validator v = new Validator(_UPort);
			ValidatorInfo info = v.GetDevicesDescription();
			if (info == null)
			{
				MessageBox.Show("CheckIfSuppored : Can't get validator info");
				return false;
			}


			bool Supported = false;
			if (info.ProductCode == "MS3" || info.ProductCode == "QL3")
			{
				int ver = Int32.Parse(info.SoftwareRevision );
				if (ver >= 375)
					Supported = true;
			}

			if (!Supported)
			{
				MessageBox.Show("Your validator does not support this functionality");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs synchronously on the UI thread; the Status flag decides both the status text and,
		/// in external mode, the DialogResult.
		/// </summary>
		private void button_verify_Click(object sender, System.EventArgs e)
		{
            VerificationFailed = false;
			if (textBox_path.Text == null)
				MessageBox.Show("File to verify not specified");

			else if (System.IO.File.Exists(textBox_path.Text) == false)
				MessageBox.Show("File to verify not found:" + textBox_path.Text);
			else
			{
				// The device check runs even when comparing against a reference file, so a
				// supported validator is still required.
				if (!CheckIfSupported()) return;

				VarsCnt = 0;
				toolStripStatusLabel_stat.Text = "Status : Verification started";

				ManageVerButton(false);

				bool Status = false;
				Hashtable htNA = new Hashtable();
				MSCPLComms.Validator v;

				// A fresh generator per run, so the Stop flag from an earlier run does not carry
				// over.
				pGen = new PatchWizard.PatchGenerator(this);

				try
				{
					listBox_result.Items.Clear();
					listBox_result.Items.Insert(0, "Verification started");

					pGen.ItemProcessedEvent += new PatchWizard.ItemProcessed(pGen_ItemProcessedEvent);

					Hashtable dif_ht;
					// Two paths: the validator path takes its result from CompareHtAndValidator,
					// and the reference-file path treats the returned table as the list of
					// differences.
					if (this.Dummy375_Config_File == null)
					{
						dif_ht = pGen.GenerateVarsInfoHt(textBox_path.Text, null, out htNA);
						v = new MSCPLComms.Validator(_UPort);
						Status = pGen.CompareHtAndValidator(dif_ht, v);
					}
					else
					{
						dif_ht = pGen.GenerateVarsInfoHt(textBox_path.Text, this.Dummy375_Config_File, out htNA);


						// An empty difference table, or one whose only entry is "Root.AutoCal",
						// counts as a pass.
						if (dif_ht.Count == 0 || (dif_ht["Root.AutoCal"] != null) && dif_ht.Count == 1)
							Status = true;
						else
						{
							if (dif_ht.Count >= 1)
							{
								// Appends to VerLog.log in the working directory, with a
								// time-stamped header line for each failed run.
								System.IO.StreamWriter sw = new System.IO.StreamWriter("VerLog.log", true);
								sw.WriteLine("**************" + DateTime.Now.ToString("hh:mm:ss"));

								int i = 0;
								foreach (PatchGen.VariableInfoHolder  vi in dif_ht.Values)
								{
									
                                    VerificationFailed = true; 
									string us = pGen.GenerateNewNameForVarification(vi);
									listBox_result.Items.Add(i.ToString() + "," + us);
									sw.WriteLine(i.ToString() + "," + us);
									++i;
								}

								sw.Close();
								listBox_result.Items.Add("Verification failed");
							}

						}
					}
				}
				catch (Exception ee)
				{
					MessageBox.Show(ee.Message);
				}

				// Re-enables the controls even after an exception, because the catch above does
				// not return.
				ManageVerButton(true);

				if (Status == false)
				{
					toolStripStatusLabel_stat.Text = "Status : failed";

				}
				else
					toolStripStatusLabel_stat.Text = "Status : complete(" + VarsCnt.ToString() + " variables verified)";
			
		
				// Maps the result onto DialogResult so the caller that opened the form can read
				// the outcome.
				if (_VerifierMode == VerifierMode.controlled_externally)
				{
					if (Status)
						this.DialogResult = DialogResult.OK;
					else
						this.DialogResult = DialogResult.Cancel;

                    // Refresh paints the listed differences, and the 5-second sleep keeps them on
                    // screen before Close; the UI thread is blocked while it sleeps.
                    if (this.VerificationFailed)
                    {
                        this.Refresh();
                        System.Threading.Thread.Sleep(5000);
                    }
					this.Close();
				}

			}
		}

		/// <summary>
		/// Progress callback from PatchGenerator, called once per processed item.
		/// </summary>
		private void pGen_ItemProcessedEvent(int Total,int Current, string Name)
		{
			// Percentage of items done, for example Current 3 of Total 12 gives 25.
			double p = ((double)Current / Total) * 100;
			progressBar1.Value = (int)p;
			if (Name != null)
			{
				listBox_result.Items.Insert(0, Name);
				listBox_result.Refresh();
			}
			VarsCnt++;
			// Pumps pending messages so repaints and a Stop click are handled while the
			// generator's loop runs on this thread.
			Application.DoEvents();
		}

		private void ConfigVerifyForm_Load(object sender, System.EventArgs e)
		{
			// Settings are loaded here, not in the constructor, so saved state is available before
			// the path box is filled.
			_SettingsHolder = (ConfigVerifyHolder)GetSettingsObject(typeof(ConfigVerifyHolder));
            
			if (_VerifierMode == VerifierMode.controlled_internally)
				textBox_path.Text = _SettingsHolder.LastConfigPath;
			else
			{
				textBox_path.Text = _ConfigPath;
				if (_ConfigPath == null)
					MessageBox.Show("ConfigVerifyForm.ConfigVerifyForm_Load : Config path not set");
			}

			ManageVerButton(true);

		}

		private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			textBox_path.Text = openFileDialog1.FileName;
			_SettingsHolder.LastConfigPath = textBox_path.Text;

			ManageVerButton(true);
		}

		/// <summary>
		/// Every control's state is set here: Yes=true means idle and Yes=false means a run is in
		/// progress, which enables only Stop.
		/// </summary>
		private void ManageVerButton(bool Yes)
		{
			// Without the map file (relative to the working directory), every input is disabled
			// regardless of Yes.
			if (System.IO.File.Exists("ql3_001.zrq") == false)
			{
				button_verify.Enabled = false;
				button_upload.Enabled = false;
				button_stop.Enabled = false;
				button_browse.Enabled = false;
				button_verify.Enabled = false;
				button_upload.Enabled = false;
				textBox_path.Enabled = false;
				label_select.Enabled = false;
				toolStripStatusLabel_stat.Text = "Status : Map file not found (do not have a permission?)";
				if (this.VerifyOnly)
					button_upload.Visible = false;
			}
			else
			{
				Logger.Log(ErrorLevel.INFORMATIONAL, "Map File found, vmode=" + _VerifierMode.ToString());

				// External mode keeps the inputs disabled, because the path and the run are driven
				// by the caller.
				bool Yes1 = Yes;
				if (_VerifierMode == VerifierMode.controlled_externally)
					Yes1 = false;

				button_verify.Enabled = Yes1;
				button_upload.Enabled = Yes1;
				button_browse.Enabled = Yes1;
				button_verify.Enabled = Yes1;
				button_upload.Enabled = Yes1;
				textBox_path.Enabled = Yes1;
				label_select.Enabled = Yes1;
				// Uses Yes, not Yes1, so Stop is enabled during runs even in external mode.
				button_stop.Enabled = !Yes;
				if (this.VerifyOnly)
					button_upload.Visible = false;
			}


		}

		/// <summary>
		/// Only interactive mode saves edits, so an externally supplied path never overwrites the
		/// stored last path.
		/// </summary>
		private void textBox_path_TextChanged(object sender, System.EventArgs e)
		{
			if (_VerifierMode == VerifierMode.controlled_externally)
				return;

			_SettingsHolder.LastConfigPath = textBox_path.Text;
		}

		/// <summary>
		/// Only sets the flag; the generator reads it on its next item, reached through the
		/// DoEvents pumping.
		/// </summary>
		private void button_stop_Click(object sender, System.EventArgs e)
		{
			pGen.StopProcessing = true;
			ManageVerButton(true);
		}

		/// <summary>
		/// Same flow as verification, but writes the table to the validator; available only when
		/// VerifyOnly is false.
		/// </summary>
		private void button_upload_Click(object sender, System.EventArgs e)
		{
			if (!CheckIfSupported()) return;

			if ((textBox_path.Text == null) || ( System.IO.File.Exists(textBox_path.Text) == false) )
				MessageBox.Show("File to upload not found");

			else
			{
				VarsCnt = 0;
				toolStripStatusLabel_stat.Text = "Status : upload started";

				ManageVerButton(false);

				bool Status = false;
				Hashtable htNA = new Hashtable();
				
				string strError = null;
				try
				{
					listBox_result.Items.Clear();
					listBox_result.Items.Insert(0, "upload started");

					pGen = new PatchWizard.PatchGenerator(this);
					pGen.ItemProcessedEvent += new PatchWizard.ItemProcessed(pGen_ItemProcessedEvent);
					Hashtable vht = pGen.GenerateVarsInfoHt(textBox_path.Text, null, out htNA);
					MSCPLComms.Validator v = new MSCPLComms.Validator(_UPort);
				
					// strError stays null if an exception is thrown before this call completes.
					Status = pGen.UploadConfigToValidator(vht, v, out strError);
				
				}
				catch (Exception ee)
				{
					MessageBox.Show(ee.Message);
				}

				ManageVerButton(true);

				if (Status == false)
				{
					toolStripStatusLabel_stat.Text = "Status : failed";

					// "Aborted" is treated as a user stop and is shown in the status text rather
					// than in a message box.
					if (strError != "Aborted")
						MessageBox.Show(strError);
					else
						toolStripStatusLabel_stat.Text = "Status : upload aborted";
				}
				else
					toolStripStatusLabel_stat.Text = "Status : complete(" + VarsCnt.ToString() + " variables uploaded)";
			}
		}

		private void ConfigVerifyForm_Activated(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Starts verification after the window is first displayed, so the progress is visible.
		/// </summary>
		private void ConfigVerifyForm_Shown(object sender, System.EventArgs e)
		{
			if (_VerifierMode == VerifierMode.controlled_externally)
			{
				this.Refresh();
				button_verify_Click(null, null);
			}
		}
	}
}
