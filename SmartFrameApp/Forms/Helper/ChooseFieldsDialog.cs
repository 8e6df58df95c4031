/*
 * A modal picker that forwards the object to show and the chosen field names to a
 * FieldChooseTreeView, and can also offer a row of numbered list checkboxes. The caller sets
 * ObjectToDisplay and ChoosenFieldNames, and optionally calls ActivateSTG(true) and sets
 * ChoosenSTGList, before showing the dialog. Ticking or unticking a list box updates
 * choosenSTGList through the handler that ActivateSTG attaches. Apply checks the number of chosen
 * fields against MaxNumberSelected before it returns OK.
 */
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Forms.Helper
{
	/// <summary>
	/// Field picker with an optional row of numbered list checkboxes, shown only after
	/// ActivateSTG(true).
	/// </summary>
	public class ChooseFieldsDialog : Form
	{
		/// <summary>
		/// Holds the last ActivateSTG argument so that Load knows whether to rebuild the list
		/// boxes.
		/// </summary>
		private bool activateSTG;

		private List<string> chosenFieldNames = new List<string>();

		private IContainer components;

		private FieldChooseTreeView fieldChooseTreeView1;

		/// <summary>
		/// A new value takes effect only when the boxes are rebuilt, by ActivateSTG(true) or by
		/// Load while active.
		/// </summary>
		private int nrOfSTGList = 2;

		private Button btnOK;

		private Button btnDiscard;

		private CheckBox chkUnCheckAll;

		private CheckBoxComboBox chkBoxSTGLists;

		private Label lblList;

		/// <summary>
		/// Holds the ticked list numbers; the checkbox handler edits this list directly.
		/// </summary>
		private List<int> choosenSTGList = new List<int>();

		/// <summary>
		/// A negative value means no limit; zero rejects any selection.
		/// </summary>
		public int MaxNumberSelected
		{
			get;
			set;
		} = -1;

		public ChooseFieldsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Write-only; the value is only passed on to the tree view.
		/// </summary>
		public object ObjectToDisplay
		{
			set
			{
				fieldChooseTreeView1.ObjectToDisplay = value;
			}
		}

		private void ChooseFieldsDialog_Load(object sender, EventArgs e)
		{
			// Rebuilds the boxes on load so a ChoosenSTGList set after ActivateSTG still shows
			// ticked.
			if (activateSTG)
			{
				UpdatechkBoxSTGList();
			}
		}

		private void chkBoxSTGLists_CheckBoxCheckedChanged(object sender, EventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			if (checkBox == null)
			{
				return;
			}
			// The box text is the list number itself, 0 to NrOfSTGList - 1, as added in
			// UpdatechkBoxSTGList.
			int listNumber = Convert.ToInt32(checkBox.Text);
			// The Contains checks keep each list number in the list at most once.
			if (!ChoosenSTGList.Contains(listNumber) && checkBox.Checked)
			{
				ChoosenSTGList.Add(listNumber);
			}
			else if (ChoosenSTGList.Contains(listNumber) && !checkBox.Checked)
			{
				ChoosenSTGList.Remove(listNumber);
			}
		}

		/// <summary>
		/// Reads and writes go straight to the tree view; this class keeps no copy of its own.
		/// </summary>
		public List<string> ChoosenFieldNames
		{
			get
			{
				return fieldChooseTreeView1.ChoosenFieldNames;
			}
			set
			{
				fieldChooseTreeView1.ChoosenFieldNames = value;
			}
		}

		public int NrOfSTGList
		{
			get
			{
				return nrOfSTGList;
			}
			set
			{
				nrOfSTGList = value;
			}
		}

		public List<int> ChoosenSTGList
		{
			get
			{
				return choosenSTGList;
			}
			set
			{
				// Only boxes that exist at this point get ticked or cleared, so the value is also
				// kept for the rebuild on Load.
				foreach (CheckBox checkBoxItem in chkBoxSTGLists.CheckBoxItems)
				{
					int item = Convert.ToInt32(checkBoxItem.Text);
					if (value.Contains(item))
					{
						checkBoxItem.Checked = true;
					}
					else
					{
						checkBoxItem.Checked = false;
					}
				}
				chkBoxSTGLists.UpdateText();
				// The list is kept by reference, so later box toggles edit the caller's list.
				choosenSTGList = value;
			}
		}

		private void UpdatechkBoxSTGList()
		{
			// Clearing first lets a repeated call rebuild the boxes instead of adding more, and
			// keeps index i in step with box i.
			chkBoxSTGLists.Clear();
			// With nrOfSTGList 2 this adds boxes 0 and 1; zero or less adds none.
			for (int i = 0; i < nrOfSTGList; i++)
			{
				chkBoxSTGLists.Items.Add(i);
				chkBoxSTGLists.CheckBoxItems[i].Checked = ChoosenSTGList.Contains(i);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Example: limit 3 with 4 fields ticked reports "4 > 3" and leaves the dialog open.
			if (MaxNumberSelected >= 0 && ChoosenFieldNames.Count > MaxNumberSelected)
			{
				ErrorManager.Instance.HandleError($"Too many selected fields {ChoosenFieldNames.Count} > {MaxNumberSelected} allowed", SwitchLevel.Info);
			}
			else
			{
				// Setting DialogResult before Close makes ShowDialog return OK.
				base.DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void btnDiscard_Click(object sender, EventArgs e)
		{
			// btnDiscard carries DialogResult.Cancel, so closing here returns Cancel.
			Close();
		}

		private void chkUnCheckAll_CheckedChanged(object sender, EventArgs e)
		{
			// The tree follows the single toggle, so every field node is either ticked or cleared
			// at once.
			fieldChooseTreeView1.CheckAllNodes(chkUnCheckAll.Checked);
		}

		public void ActivateSTG(bool activate)
		{
			if (!activate)
			{
				// 449 is the tree's designer height, which fills the area when the list row is
				// hidden.
				fieldChooseTreeView1.Size = new Size(198, 449);
				chkBoxSTGLists.Visible = false;
				lblList.Visible = false;
			}
			else
			{
				// 27 pixels shorter than 449 to free the row where the label and list box sit.
				fieldChooseTreeView1.Size = new Size(198, 422);
				chkBoxSTGLists.Visible = true;
				lblList.Visible = true;
				UpdatechkBoxSTGList();
				chkBoxSTGLists.CheckBoxCheckedChanged += chkBoxSTGLists_CheckBoxCheckedChanged;
			}
			activateSTG = activate;
		}

		/// <summary>
		/// Frees the designer components container before the base form cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The list label and combo start hidden until ActivateSTG(true) shows them, and the tree's
		/// initial field names come from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			SmartFrame.App.Controls.CheckBoxProperties checkBoxProperties = new SmartFrame.App.Controls.CheckBoxProperties();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ChooseFieldsDialog));
			btnOK = new System.Windows.Forms.Button();
			btnDiscard = new System.Windows.Forms.Button();
			chkUnCheckAll = new System.Windows.Forms.CheckBox();
			lblList = new System.Windows.Forms.Label();
			chkBoxSTGLists = new SmartFrame.App.Controls.CheckBoxComboBox();
			fieldChooseTreeView1 = new SmartFrame.App.Forms.Helper.FieldChooseTreeView();
			SuspendLayout();
			btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			btnOK.Location = new System.Drawing.Point(12, 482);
			btnOK.Name = "btnOK";
			btnOK.Size = new System.Drawing.Size(75, 23);
			btnOK.TabIndex = 1;
			btnOK.Text = "Apply";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new System.EventHandler(btnOK_Click);
			btnDiscard.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			btnDiscard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnDiscard.Location = new System.Drawing.Point(111, 482);
			btnDiscard.Name = "btnDiscard";
			btnDiscard.Size = new System.Drawing.Size(75, 23);
			btnDiscard.TabIndex = 2;
			btnDiscard.Text = "Cancel";
			btnDiscard.UseVisualStyleBackColor = true;
			btnDiscard.Click += new System.EventHandler(btnDiscard_Click);
			chkUnCheckAll.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			chkUnCheckAll.AutoSize = true;
			chkUnCheckAll.Location = new System.Drawing.Point(13, 455);
			chkUnCheckAll.Name = "chkUnCheckAll";
			chkUnCheckAll.Size = new System.Drawing.Size(125, 17);
			chkUnCheckAll.TabIndex = 3;
			chkUnCheckAll.Text = "Check / Uncheck all";
			chkUnCheckAll.UseVisualStyleBackColor = true;
			chkUnCheckAll.CheckedChanged += new System.EventHandler(chkUnCheckAll_CheckedChanged);
			lblList.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			lblList.AutoSize = true;
			lblList.Location = new System.Drawing.Point(10, 431);
			lblList.Name = "lblList";
			lblList.Size = new System.Drawing.Size(31, 13);
			lblList.TabIndex = 5;
			lblList.Text = "Lists:";
			lblList.Visible = false;
			chkBoxSTGLists.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			checkBoxProperties.ForeColor = System.Drawing.SystemColors.ControlText;
			chkBoxSTGLists.CheckBoxProperties = checkBoxProperties;
			chkBoxSTGLists.DisplayMemberSingleItem = "";
			chkBoxSTGLists.FormattingEnabled = true;
			chkBoxSTGLists.Location = new System.Drawing.Point(43, 428);
			chkBoxSTGLists.Name = "chkBoxSTGLists";
			chkBoxSTGLists.Size = new System.Drawing.Size(143, 21);
			chkBoxSTGLists.TabIndex = 4;
			chkBoxSTGLists.Visible = false;
			fieldChooseTreeView1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			fieldChooseTreeView1.ChoosenFieldNames = (System.Collections.Generic.List<string>)componentResourceManager.GetObject("fieldChooseTreeView1.ChoosenFieldNames");
			fieldChooseTreeView1.FieldTypeSelector = SmartFrame.App.Manager.Helper.DescriptionHelper.FieldTypeSelector.All;
			fieldChooseTreeView1.Location = new System.Drawing.Point(0, 0);
			fieldChooseTreeView1.Name = "fieldChooseTreeView1";
			fieldChooseTreeView1.ObjectToDisplay = null;
			fieldChooseTreeView1.Size = new System.Drawing.Size(198, 449);
			fieldChooseTreeView1.TabIndex = 0;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(198, 510);
			base.Controls.Add(lblList);
			base.Controls.Add(chkBoxSTGLists);
			base.Controls.Add(chkUnCheckAll);
			base.Controls.Add(btnDiscard);
			base.Controls.Add(btnOK);
			base.Controls.Add(fieldChooseTreeView1);
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "ChooseFieldsDialog";
			base.Text = "ChooseFieldsDialog";
			base.Load += new System.EventHandler(ChooseFieldsDialog_Load);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
