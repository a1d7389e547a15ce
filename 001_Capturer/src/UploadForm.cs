/*
 * Lets the user pick a test from a list and downloads its files into a folder named after the
 * test, next to the executable. The data comes from one of two sources: when
 * Options.CollectorAccess is false it is read straight from the database through DBComm, and
 * otherwise it is requested from the collector over HTTP through Client, whose replies arrive
 * later in TestListResponse and FileListResponse. On load the list is filled. OK builds m_test
 * from the selected row and writes each file, then sets DialogResult.OK so the caller can read
 * Test. Any failure resets m_test to null, and ResolveInside keeps every written path inside its
 * base folder.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using HttpComm;
using XmlComm;
using DBComm;
using CommonGui;

namespace Capturer
{
	/// <summary>
	/// Description résumée de UploadForm.
	/// </summary>
	public class UploadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays null until OK has built a test, and goes back to null whenever building or
		/// downloading fails.
		/// </summary>
		private STest m_test=null;

		public UploadForm()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du Concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UploadForm));
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// button3
			// 
			this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button3.Location = new System.Drawing.Point(208, 224);
			this.button3.Name = "button3";
			this.button3.TabIndex = 12;
			this.button3.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(120, 224);
			this.button2.Name = "button2";
			this.button2.TabIndex = 11;
			this.button2.Text = "OK";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(264, 16);
			this.label1.TabIndex = 13;
			this.label1.Text = "Choose a test to upload";
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3});
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(8, 32);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(384, 176);
			this.listView1.TabIndex = 14;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Date";
			this.columnHeader1.Width = 124;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Name";
			this.columnHeader2.Width = 189;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Version";
			this.columnHeader3.Width = 62;
			// 
			// UploadForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 262);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "UploadForm";
			this.Text = "UploadForm";
			this.Load += new System.EventHandler(this.UploadForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		// Validation du formulaire
		private void button2_Click(object sender, System.EventArgs e)
		{
			// Validation
			if (listView1.SelectedItems.Count==0)
			{
				MessageBox.Show(CommonGui.MyResourceManager.GetString("txtCaptureUploadFormMsg1"));
				return;
			}
			ListViewItem item=listView1.SelectedItems[0];
			m_test=new STest();
			// The Tag holds the boxed int id stored when the row was added, so this unboxing cast
			// needs exactly an int.
			m_test.Id=(int)item.Tag;
			// The text was written with DateTime.ToString when the list was filled, so parsing it
			// back relies on the same culture.
			m_test.Date=Convert.ToDateTime(item.Text);
			m_test.Name=item.SubItems[1].Text;
			m_test.Version=Convert.ToInt32(item.SubItems[2].Text);
			// Language sits in a fourth subitem that has no column, so it is kept but not shown.
			m_test.Language=item.SubItems[3].Text;
			try
			{
				// A name that leaves the executable folder, such as "..\x", makes ResolveInside
				// throw; the dialog then stays open with no test.
				m_test.Path=ResolveInside(Path.GetDirectoryName(Application.ExecutablePath),m_test.Name);
			}
			catch (Exception except)
			{
				MessageBox.Show(except.Message,"Capturer");
				m_test=null;
				return;
			}

			// Traitement
			if (CommonGui.Options.CollectorAccess==false)
			{
				// The database path runs synchronously and closes the dialog on both success and
				// failure.
				try
				{
					// Chargement
					DBComm.DBFile fileTest=new DBComm.DBFile();
					fileTest.ConnexionStringBuild(CommonGui.Options.DataBase,
												CommonGui.Options.DataSource, CommonGui.Options.Login,
												CommonGui.Options.Password);
					int[] id=null;
					string[] name=null;
					int[] version=null;
					string[] content=null;
					int[] type=null;
					int[] sequence=null;
					// The arrays are filled in parallel, so index f reads the same file from each
					// of them; content holds the file text.
					fileTest.ListWithTestId(m_test.Id,ref id,ref name,ref version,
											ref content,ref type,ref sequence);

					// Ajout
					for (int f=0;f<id.Length;f++)
					{
						SFile file=new SFile();
						file.Id=id[f];
						file.Name=name[f];
						file.Version=version[f];
						file.Type=(SFile.FileType)type[f];
						file.Path=m_test.Path;
						file.SetFileTypeFromExtension();
						if (Directory.Exists(file.Path)==false)
						{
							// On crée le repertoire
							Directory.CreateDirectory(file.Path);
						}
						// The file name is resolved again so that it cannot point outside the test
						// folder.
						StreamWriter writer=new StreamWriter(ResolveInside(file.Path,file.Name));
						writer.Write(content[f]);
						writer.Close();
						m_test.Files.Add(file);
					}

					// Ok
					DialogResult=DialogResult.OK;
				}
				catch (Exception except)
				{
					MessageBox.Show(except.Message,"Capturer");
					DialogResult=DialogResult.Cancel;
					m_test=null;
				}
				Close();
				// Returning here limits the collector request below to the CollectorAccess case,
				// where the dialog stays open until FileListResponse closes it.
				return;
			}

			// Appel du web service
			Client.FileList(m_test.Id,CommonGui.Options.CollectorHost,CommonGui.Options.CollectorPort,
							new HttpComm.Sender.ProcessResponseDelegate(FileListResponse));
		}

		// Chargement du formulaire
		private void UploadForm_Load(object sender, System.EventArgs e)
		{
			// Localized strings replace the designer texts, including the column headers.
			this.Text=CommonGui.MyResourceManager.GetString("txtCaptureUploadTitle");
			this.label1.Text=CommonGui.MyResourceManager.GetString("txtCaptureUploadLabel1");
			this.button2.Text=CommonGui.MyResourceManager.GetString("txtButtonOK");
			this.button3.Text=CommonGui.MyResourceManager.GetString("txtButtonCancel");
			listView1.Columns[0].Text=CommonGui.MyResourceManager.GetString("txtCaptureUploadListDate");
			listView1.Columns[1].Text=CommonGui.MyResourceManager.GetString("txtCaptureUploadListName");
			listView1.Columns[2].Text=CommonGui.MyResourceManager.GetString("txtCaptureUploadListVersion");

			// Lecture des Tests
			if (CommonGui.Options.CollectorAccess==false)
			{
				try
				{
					// Chargement
					DBComm.DBTest test=new DBComm.DBTest();
					test.ConnexionStringBuild(CommonGui.Options.DataBase,
												CommonGui.Options.DataSource, CommonGui.Options.Login,
												CommonGui.Options.Password);
					int[] id=null;
					string[] name=null;
					DateTime[] date=null;
					int[] version=null;
					string[] language=null;
					// Fills five parallel arrays, one entry per test.
					test.List(ref id, ref name, ref date, ref version, ref language);

					// Ajout
					for (int cpt=0;cpt<id.Length;cpt++)
					{
						ListViewItem item=new ListViewItem(date[cpt].ToString());
						item.SubItems.Add(name[cpt]);
						item.SubItems.Add(version[cpt].ToString());
						item.SubItems.Add(language[cpt]);
						// The id is kept in Tag so button2_Click can read it back without showing
						// it.
						item.Tag=id[cpt];
						listView1.Items.Add(item);
					}
				}
				catch (Exception except)
				{
					MessageBox.Show(except.Message,"Capturer");
					DialogResult=DialogResult.Cancel;
					// Closing from Load on failure dismisses the dialog with Cancel before the
					// user can act.
					Close();
				}
				return;
			}
			// Asynchronous: the list stays empty until TestListResponse receives the reply.
			Client.TestList(CommonGui.Options.CollectorHost,CommonGui.Options.CollectorPort,
							new HttpComm.Sender.ProcessResponseDelegate(TestListResponse));
		}

		private void TestListResponse(HttpMessage response)
		{
			// The reply comes on the sender's thread: the list is filled on the form's own thread.
			if (InvokeRequired)
			{
				// Posts the same handler with the same response onto the form's thread and
				// returns, so the body below runs only there.
				BeginInvoke(new HttpComm.Sender.ProcessResponseDelegate(TestListResponse), new object[] { response });
				return;
			}
			// Retourne la liste des Tests
			byte[] bodies=response.Body;
			StringBuilder builder=new StringBuilder();
			// Reads ContentLength bytes and turns each byte into one char of the same value, for
			// example 0x41 into 'A'.
			for (int cpt=0;cpt<response.ContentLength;cpt++)
			{
				builder.Append(Convert.ToChar(bodies[cpt]));
			}
			string dataxml=builder.ToString();

			// Extraction du xml
			XmlDataTestStruct[] s_tests=XmlDataTestStruct.FromArrayXml(dataxml);

			// Ajout
			for (int f=0;f<s_tests.Length;f++)
			{
				ListViewItem item=new ListViewItem(s_tests[f].date.ToString());
				item.SubItems.Add(s_tests[f].name);
				item.SubItems.Add(s_tests[f].version.ToString());
				item.SubItems.Add(s_tests[f].language);
				// Same Tag convention as the database path, so button2_Click treats both sources
				// alike.
				item.Tag=s_tests[f].id;
				listView1.Items.Add(item);
			}
		}

		private void FileListResponse(HttpMessage response)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new HttpComm.Sender.ProcessResponseDelegate(FileListResponse), new object[] { response });
				return;
			}
			// Retourne la liste des Fichiers
			byte[] bodies=response.Body;
			StringBuilder builder=new StringBuilder();
			for (int cpt=0;cpt<response.ContentLength;cpt++)
			{
				builder.Append(Convert.ToChar(bodies[cpt]));
			}
			string dataxml=builder.ToString();

			// Extraction du xml
			XmlDataFileStruct[] s_files=XmlDataFileStruct.FromArrayXml(dataxml);

			// Ajout
			try
			{
				for (int f=0;f<s_files.Length;f++)
				{
					SFile file=new SFile();
					file.Id=s_files[f].id;
					file.Name=s_files[f].name;
					file.Version=s_files[f].version;
					file.Type=(SFile.FileType)s_files[f].type;
					// m_test.Path was set in button2_Click before the request was sent.
					file.Path=m_test.Path;
					file.SetFileTypeFromExtension();
					// Resolved before the directory is created, so an invalid name fails before
					// anything is created for it.
					string target=ResolveInside(file.Path,file.Name);
					if (Directory.Exists(file.Path)==false)
					{
						// On crée le repertoire
						Directory.CreateDirectory(file.Path);
					}
					StreamWriter writer=new StreamWriter(target);
					writer.Write(s_files[f].script);
					writer.Close();

					m_test.Files.Add(file);
				}
			}
			catch (Exception except)
			{
				// Files written before the failing one stay on disk, but the dialog returns Cancel
				// with no test.
				MessageBox.Show(except.Message,"Capturer");
				DialogResult=DialogResult.Cancel;
				m_test=null;
				Close();
				return;
			}

			
			DialogResult=DialogResult.OK;
			Close();
		}

		// Chemin complet d'un nom à l'intérieur d'un répertoire
		private static string ResolveInside(string baseFolder, string name)
		{
			// Normalizes the root to end with exactly one separator, so "C:\app" becomes "C:\app\"
			// and "C:\app2\x" fails the prefix test.
			string root=Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar)+Path.DirectorySeparatorChar;
			string full=Path.GetFullPath(Path.Combine(root,name));
			// Compares ignoring case, so paths that differ only in letter case still count as
			// inside.
			if (!full.StartsWith(root,StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("Invalid name: "+name);
			}
			return full;
		}

		/// <summary>
		/// Null unless OK completed successfully; the caller reads it after DialogResult.OK.
		/// </summary>
		public STest Test
		{
			get
			{
				return m_test;
			}
			set
			{
				m_test=value;
			}
		}
	}
}
