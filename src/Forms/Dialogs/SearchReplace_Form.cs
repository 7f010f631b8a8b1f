/*
 * Shows a find-and-replace dialog whose controls hold the search settings, which the owning
 * SearchReplace object reads and writes through internal properties. The buttons call the owner's
 * FireFindNext, FireReplace or FireReplaceAll, and a FindExpressionException from those calls is
 * shown in a message box. Each settings change increments nChangeVersion, exposed as
 * ChangeVersion, so a caller can tell that something has changed. When the owner has replace
 * turned off, the constructor hides the replace row and moves the rest of the layout up. The three
 * action buttons are enabled only while the find text is non-empty.
 */
using System;
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Dialogs
{
	/// <summary>
	/// Find and replacer dialog.
	/// </summary>
	public class SearchReplace_Form : System.Windows.Forms.Form
	{
		#region Windows Codegen fields

		/// <summary>
		/// Owner that receives the button actions. It is dereferenced in the constructor and in
		/// every action handler, so it must not be null.
		/// </summary>
		private SearchReplace srdOwner;
		/// <summary>
		/// Settings-change counter. Only whether it differs from an earlier reading matters, and
		/// nothing in this class resets it.
		/// </summary>
		private int nChangeVersion;
		private GalroRo.Interior.Forms.Windows.MRUList mrulFindWhat;
		private GalroRo.Interior.Forms.Windows.MRUList mrulReplaceWith;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbFindWhat;
		private System.Windows.Forms.ComboBox cbReplaceWith;
		private System.Windows.Forms.Button btnReplace;
		private System.Windows.Forms.Button btnReplaceAll;
		private System.Windows.Forms.Button btnFindNext;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.RadioButton rbDirectionUp;
		private System.Windows.Forms.RadioButton rbDirectionDown;
		private System.Windows.Forms.GroupBox gbConditions;
		private System.Windows.Forms.ComboBox cbSearchMeathod;
		private System.Windows.Forms.CheckBox cbWholeWord;
		private System.Windows.Forms.CheckBox cbMatchCase;
		private System.Windows.Forms.CheckBox cbUse;
		private System.Windows.Forms.GroupBox gbDirection;
		private System.Windows.Forms.RadioButton rbSelectedText;
		private System.Windows.Forms.RadioButton rbWholeDocument;
		private System.Windows.Forms.Label lblReplaceWith;
		private System.Windows.Forms.ToolTip toolTip;

		#endregion

		/// <summary>
		/// Designer container that owns the tooltip component and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;



		#region Public methods
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="srdOwner">Parent object</param>
		public SearchReplace_Form(SearchReplace srdOwner)
		{
			InitializeComponent();

			// InitializeComponent must already have run, because HideReplace reads the positions
			// of the created controls.
			this.srdOwner = srdOwner;
			if (!this.srdOwner.ReplaceEnabled)
			{
				HideReplace();
			}

			// The MRU lists wrap the combo boxes after any hiding, so they receive the final
			// controls.
			mrulFindWhat = new Forms.Windows.MRUList(cbFindWhat);
			mrulReplaceWith = new Forms.Windows.MRUList(cbReplaceWith);
		}


		/// <summary>
		/// Dispose of the resources (other than memory) used by the form.
		/// </summary>
		/// <param name="disposing">Set to true to free resources held by the object.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The container is only disposed when disposing is true, that is, on an explicit
				// Dispose rather than during finalisation.
				if ( components != null ) 
					components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Windows Codegen
		/// <summary>
		/// This method is required for Windows Forms designer support. 
		/// Do not change the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.cbFindWhat = new System.Windows.Forms.ComboBox();
			this.lblReplaceWith = new System.Windows.Forms.Label();
			this.cbReplaceWith = new System.Windows.Forms.ComboBox();
			this.btnFindNext = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnReplaceAll = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.gbDirection = new System.Windows.Forms.GroupBox();
			this.rbDirectionDown = new System.Windows.Forms.RadioButton();
			this.rbDirectionUp = new System.Windows.Forms.RadioButton();
			this.gbConditions = new System.Windows.Forms.GroupBox();
			this.cbSearchMeathod = new System.Windows.Forms.ComboBox();
			this.cbUse = new System.Windows.Forms.CheckBox();
			this.cbWholeWord = new System.Windows.Forms.CheckBox();
			this.cbMatchCase = new System.Windows.Forms.CheckBox();
			this.rbSelectedText = new System.Windows.Forms.RadioButton();
			this.rbWholeDocument = new System.Windows.Forms.RadioButton();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.gbDirection.SuspendLayout();
			this.gbConditions.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Fi&nd what";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbFindWhat
			// 
			this.cbFindWhat.Location = new System.Drawing.Point(84, 8);
			this.cbFindWhat.MaxDropDownItems = 10;
			this.cbFindWhat.Name = "cbFindWhat";
			this.cbFindWhat.Size = new System.Drawing.Size(240, 21);
			this.cbFindWhat.TabIndex = 0;
			this.toolTip.SetToolTip(this.cbFindWhat, "Text to find");
			this.cbFindWhat.TextChanged += new System.EventHandler(this.cbFindWhat_TextChanged);
			this.cbFindWhat.Enter += new System.EventHandler(this.cbFindWhat_Enter);
			// 
			// lblReplaceWith
			// 
			this.lblReplaceWith.Location = new System.Drawing.Point(8, 32);
			this.lblReplaceWith.Name = "lblReplaceWith";
			this.lblReplaceWith.Size = new System.Drawing.Size(72, 20);
			this.lblReplaceWith.TabIndex = 2;
			this.lblReplaceWith.Text = "Re&place with";
			this.lblReplaceWith.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbReplaceWith
			// 
			this.cbReplaceWith.Location = new System.Drawing.Point(84, 32);
			this.cbReplaceWith.MaxDropDownItems = 10;
			this.cbReplaceWith.Name = "cbReplaceWith";
			this.cbReplaceWith.Size = new System.Drawing.Size(240, 21);
			this.cbReplaceWith.TabIndex = 1;
			this.toolTip.SetToolTip(this.cbReplaceWith, "Text to replace the text that has been found");
			this.cbReplaceWith.TextChanged += new System.EventHandler(this.cbReplaceWith_TextChanged);
			this.cbReplaceWith.Enter += new System.EventHandler(this.cbReplaceWith_Enter);
			// 
			// btnFindNext
			// 
			this.btnFindNext.Location = new System.Drawing.Point(332, 8);
			this.btnFindNext.Name = "btnFindNext";
			this.btnFindNext.Size = new System.Drawing.Size(80, 24);
			this.btnFindNext.TabIndex = 6;
			this.btnFindNext.Text = "&Find Next";
			this.toolTip.SetToolTip(this.btnFindNext, "Find the next occurance of Find Text");
			this.btnFindNext.Click += new System.EventHandler(this.btnFindNext_Click);
			// 
			// btnReplace
			// 
			this.btnReplace.Location = new System.Drawing.Point(332, 40);
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.Size = new System.Drawing.Size(80, 24);
			this.btnReplace.TabIndex = 7;
			this.btnReplace.Text = "&Replace";
			this.toolTip.SetToolTip(this.btnReplace, "Replace the current selection with Replace Text");
			this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
			// 
			// btnReplaceAll
			// 
			this.btnReplaceAll.Location = new System.Drawing.Point(332, 72);
			this.btnReplaceAll.Name = "btnReplaceAll";
			this.btnReplaceAll.Size = new System.Drawing.Size(80, 24);
			this.btnReplaceAll.TabIndex = 8;
			this.btnReplaceAll.Text = "Replace &All";
			this.toolTip.SetToolTip(this.btnReplaceAll, "Replace all occurances of Find Text with Replace Text");
			this.btnReplaceAll.Click += new System.EventHandler(this.btnReplaceAll_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(332, 140);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(80, 24);
			this.btnClose.TabIndex = 9;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// gbDirection
			// 
			this.gbDirection.Controls.Add(this.rbDirectionDown);
			this.gbDirection.Controls.Add(this.rbDirectionUp);
			this.gbDirection.Location = new System.Drawing.Point(236, 76);
			this.gbDirection.Name = "gbDirection";
			this.gbDirection.Size = new System.Drawing.Size(84, 88);
			this.gbDirection.TabIndex = 5;
			this.gbDirection.TabStop = false;
			this.gbDirection.Text = "Direction";
			// 
			// rbDirectionDown
			// 
			this.rbDirectionDown.Checked = true;
			this.rbDirectionDown.Location = new System.Drawing.Point(12, 52);
			this.rbDirectionDown.Name = "rbDirectionDown";
			this.rbDirectionDown.Size = new System.Drawing.Size(52, 20);
			this.rbDirectionDown.TabIndex = 1;
			this.rbDirectionDown.TabStop = true;
			this.rbDirectionDown.Text = "&Down";
			this.rbDirectionDown.CheckedChanged += new System.EventHandler(this.rbDirectionDown_CheckedChanged);
			// 
			// rbDirectionUp
			// 
			this.rbDirectionUp.Location = new System.Drawing.Point(12, 28);
			this.rbDirectionUp.Name = "rbDirectionUp";
			this.rbDirectionUp.Size = new System.Drawing.Size(52, 20);
			this.rbDirectionUp.TabIndex = 0;
			this.rbDirectionUp.Text = "&Up";
			this.rbDirectionUp.CheckedChanged += new System.EventHandler(this.rbDirectionUp_CheckedChanged);
			// 
			// gbConditions
			// 
			this.gbConditions.Controls.Add(this.cbSearchMeathod);
			this.gbConditions.Controls.Add(this.cbUse);
			this.gbConditions.Controls.Add(this.cbWholeWord);
			this.gbConditions.Controls.Add(this.cbMatchCase);
			this.gbConditions.Location = new System.Drawing.Point(8, 76);
			this.gbConditions.Name = "gbConditions";
			this.gbConditions.Size = new System.Drawing.Size(220, 88);
			this.gbConditions.TabIndex = 4;
			this.gbConditions.TabStop = false;
			this.gbConditions.Text = "Conditions";
			// 
			// cbSearchMeathod
			// 
			this.cbSearchMeathod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSearchMeathod.Enabled = false;
			this.cbSearchMeathod.Items.AddRange(new object[] {
				"Wild Card",
				"Regalar Expression"});
			this.cbSearchMeathod.Location = new System.Drawing.Point(56, 60);
			this.cbSearchMeathod.Name = "cbSearchMeathod";
			this.cbSearchMeathod.Size = new System.Drawing.Size(156, 21);
			this.cbSearchMeathod.TabIndex = 3;
			// 
			// cbUse
			// 
			this.cbUse.Location = new System.Drawing.Point(8, 60);
			this.cbUse.Name = "cbUse";
			this.cbUse.Size = new System.Drawing.Size(48, 20);
			this.cbUse.TabIndex = 2;
			this.cbUse.Text = "U&se";
			this.toolTip.SetToolTip(this.cbUse, "Check to use regular expressions or wildcards");
			this.cbUse.CheckedChanged += new System.EventHandler(this.cbUse_CheckedChanged);
			// 
			// cbWholeWord
			// 
			this.cbWholeWord.Location = new System.Drawing.Point(8, 18);
			this.cbWholeWord.Name = "cbWholeWord";
			this.cbWholeWord.Size = new System.Drawing.Size(120, 20);
			this.cbWholeWord.TabIndex = 0;
			this.cbWholeWord.Text = "&Whole Word Only";
			this.toolTip.SetToolTip(this.cbWholeWord, "Search for complete words only");
			this.cbWholeWord.CheckedChanged += new System.EventHandler(this.cbWholeWord_CheckedChanged);
			// 
			// cbMatchCase
			// 
			this.cbMatchCase.Location = new System.Drawing.Point(8, 40);
			this.cbMatchCase.Name = "cbMatchCase";
			this.cbMatchCase.Size = new System.Drawing.Size(120, 20);
			this.cbMatchCase.TabIndex = 1;
			this.cbMatchCase.Text = "&Match Case";
			this.toolTip.SetToolTip(this.cbMatchCase, "The text must have the same case to match the Find Text");
			this.cbMatchCase.CheckedChanged += new System.EventHandler(this.cbMatchCase_CheckedChanged);
			// 
			// rbSelectedText
			// 
			this.rbSelectedText.Location = new System.Drawing.Point(212, 56);
			this.rbSelectedText.Name = "rbSelectedText";
			this.rbSelectedText.Size = new System.Drawing.Size(100, 20);
			this.rbSelectedText.TabIndex = 3;
			this.rbSelectedText.Text = "Selected &Text";
			this.toolTip.SetToolTip(this.rbSelectedText, "Search the selected text only");
			this.rbSelectedText.CheckedChanged += new System.EventHandler(this.rbSelectedText_CheckedChanged);
			// 
			// rbWholeDocument
			// 
			this.rbWholeDocument.Checked = true;
			this.rbWholeDocument.Location = new System.Drawing.Point(84, 56);
			this.rbWholeDocument.Name = "rbWholeDocument";
			this.rbWholeDocument.Size = new System.Drawing.Size(120, 20);
			this.rbWholeDocument.TabIndex = 2;
			this.rbWholeDocument.TabStop = true;
			this.rbWholeDocument.Text = "Whole &Document";
			this.toolTip.SetToolTip(this.rbWholeDocument, "Search the whole document");
			this.rbWholeDocument.CheckedChanged += new System.EventHandler(this.rbWholeDocument_CheckedChanged);
			// 
			// SearchReplace_Form
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(420, 170);
			this.Controls.Add(this.rbSelectedText);
			this.Controls.Add(this.rbWholeDocument);
			this.Controls.Add(this.cbReplaceWith);
			this.Controls.Add(this.cbFindWhat);
			this.Controls.Add(this.gbConditions);
			this.Controls.Add(this.gbDirection);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnReplaceAll);
			this.Controls.Add(this.btnReplace);
			this.Controls.Add(this.btnFindNext);
			this.Controls.Add(this.lblReplaceWith);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchReplace_Form";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search Text";
			this.Load += new System.EventHandler(this.SearchReplace_Form_Load);
			this.Activated += new System.EventHandler(this.SearchReplace_Form_Activated);
			this.Deactivate += new System.EventHandler(this.SearchReplace_Form_Deactivate);
			this.gbDirection.ResumeLayout(false);
			this.gbConditions.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Windows Eventhandlers

		/// <summary>
		/// Setup stuff.
		/// </summary>
		private void SearchReplace_Form_Load(object sender, System.EventArgs e)
		{
			// The method list starts with no selection, so Wild Card is chosen here. If the
			// SearchMeathod setter has already chosen index 1, that choice is kept.
			if ( cbSearchMeathod.SelectedIndex == -1 )
			{
				cbSearchMeathod.SelectedIndex = 0;
			}
			// Sets the button state for the initial find text, including text assigned before the
			// form loaded.
			CheckControls();
		}


		/// <summary>
		/// Stop the window being translucent.
		/// </summary>
		private void SearchReplace_Form_Activated(object sender, System.EventArgs e)
		{
			// The Activated and Deactivate handlers together leave the dialog opaque while focused
			// and 70% opaque otherwise.
			Opacity = 1.0D;		
		}


		/// <summary>
		/// Make the window translucent.
		/// </summary>
		private void SearchReplace_Form_Deactivate(object sender, System.EventArgs e)
		{
			Opacity = 0.7D;
		}
		#endregion


		#region Control Eventhandlers

		/// <summary>
		/// Select the contents of the combobox on entry.
		/// </summary>
		private void cbFindWhat_Enter(object sender, System.EventArgs e)
		{
            cbFindWhat.SelectAll();
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void cbFindWhat_TextChanged(object sender, System.EventArgs e)
		{
			// Only the find text affects the button state, so this handler is the only text
			// handler that calls CheckControls.
			CheckControls();
            nChangeVersion++;
        }


		/// <summary>
		/// Select the contents of the combobox on entry.
		/// </summary>
		private void cbReplaceWith_Enter(object sender, System.EventArgs e)
		{
			cbReplaceWith.SelectAll();
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void cbReplaceWith_TextChanged(object sender, System.EventArgs e)
		{
            nChangeVersion++;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void rbWholeDocument_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void rbSelectedText_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void cbWholeWord_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void cbMatchCase_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void cbUse_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
            // Whole word is disabled while wildcard or regex matching is on, but its Checked value
            // is kept, and WholeWordOnly still returns it.
            cbWholeWord.Enabled = !cbUse.Checked;
			cbSearchMeathod.Enabled = cbUse.Checked;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void rbDirectionUp_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
		}


		/// <summary>
		/// Increment the change version  to show the settings have changed.
		/// </summary>
		private void rbDirectionDown_CheckedChanged(object sender, System.EventArgs e)
		{
			nChangeVersion++;
		}
		#endregion

		#region Button Handlers

		/// <summary>
		/// Fires the find next event.
		/// </summary>
		private void btnFindNext_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Store the MRU lists.
				mrulFindWhat.StoreCurrent();
				// Both lists are stored before the owner is called, so the entries remain even if
				// the call throws.
				mrulReplaceWith.StoreCurrent();

				srdOwner.FireFindNext();
			}
			catch (SearchReplace.FindExpressionException expException)
			{
				// Only FindExpressionException is caught, and its InnerException supplies the
				// text, so other exceptions reach the caller.
				MessageBox.Show(this, expException.InnerException.Message, "Search/Replace Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Fire the replace event.
		/// </summary>
		private void btnReplace_Click(object sender, System.EventArgs e)
		{
			try 
			{ 
				// Unlike Find Next and Replace All, a single replace does not store the MRU lists.
				srdOwner.FireReplace(); 
			}
			catch (SearchReplace.FindExpressionException expException)
			{
				MessageBox.Show(this, expException.InnerException.Message, "Search/Replace Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Fires the replace all event.
		/// </summary>
		private void btnReplaceAll_Click(object sender, System.EventArgs e)
		{
			try 
			{ 
				// Store the MRU lists.
				mrulFindWhat.StoreCurrent();
				mrulReplaceWith.StoreCurrent();

				srdOwner.FireReplaceAll(); 
			}
			catch (SearchReplace.FindExpressionException expException)
			{
				MessageBox.Show(this, expException.InnerException.Message, "Search/Replace Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Close the dialog.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Text to find.
		/// </summary>
		internal string FindWhat
		{
			get { return cbFindWhat.Text; }
			set
			{
				// An empty value leaves the current text unchanged, and a null value throws here.
				// Clearing the selection first keeps the new text from being tied to a list item.
				// Setting Text raises TextChanged, which updates the buttons and the change
				// version.
				if (value.Length > 0)
				{
					cbFindWhat.SelectedIndex = -1;
					cbFindWhat.Text = value;
				}
			}
		}


		/// <summary>
		/// Store of previous searches.
		/// </summary>
		internal string FindWhatMRU
		{
			get { return mrulFindWhat.GetList(); }
			set 
			{ 
                // The version is bumped before the list is replaced.
                nChangeVersion++;
                mrulFindWhat.SetList(value);
			}
		}


		/// <summary>
		/// Text to replace with.
		/// </summary>
		internal string ReplaceWith
		{
			get { return cbReplaceWith.Text; }
			set
			{
				if (value.Length > 0)
				{
					cbReplaceWith.SelectedIndex = -1;
					cbReplaceWith.Text = value;
				}
			}
		}


		/// <summary>
		/// Store of previously replaced with texts.
		/// </summary>
		internal string ReplaceWithMRU
		{
			get { return mrulReplaceWith.GetList(); }
			set 
			{ 
                nChangeVersion++;
                mrulReplaceWith.SetList(value); 
			}
		}


		/// <summary>
		/// Search the selection or the whole document.
		/// </summary>
		internal SearchReplace.Scope SearchScope
		{
			// Any state other than whole document reports Selection.
			get { return rbWholeDocument.Checked ? SearchReplace.Scope.Document : SearchReplace.Scope.Selection; }
			set
			{
				// Each assignment that flips a radio button raises its CheckedChanged handler,
				// which bumps the change version.
				rbWholeDocument.Checked = value == SearchReplace.Scope.Document;
				rbSelectedText.Checked = value == SearchReplace.Scope.Selection;
			}
		}


		/// <summary>
		/// Text to search in.
		/// </summary>
		internal string SearchIn
		{
			get { return string.Empty; }
		}


		/// <summary>
		/// Find whole words only.
		/// </summary>
		internal bool WholeWordOnly
		{
			get { return cbWholeWord.Checked; }
			set { cbWholeWord.Checked = value; }

		}

		/// <summary>
		/// Search is case sensetive.
		/// </summary>
		internal bool MatchCase
		{
			get { return cbMatchCase.Checked; }
			set { cbMatchCase.Checked = value; }
		}


		/// <summary>
		/// Search using wild cards or regex.
		/// </summary>
		internal SearchReplace.Meathod SearchMeathod
		{
			get 
			{
				if (cbUse.Checked)
				{
					// If Use is checked before Load has chosen an index, the index is -1, neither
					// branch matches, and Normal is returned.
					if (cbSearchMeathod.SelectedIndex == 0)
					{
						return SearchReplace.Meathod.WildCard;
					}
					if (cbSearchMeathod.SelectedIndex == 1)
					{
						return SearchReplace.Meathod.RegEx;
					}
				}
				return SearchReplace.Meathod.Normal;
			}
			set 
			{
				// Any method other than Normal turns on "Use". Any value other than WildCard selects
				// index 1. Changing cbUse.Checked fires cbUse_CheckedChanged, which bumps the
				// change version and enables or disables the method list.
				cbUse.Checked = value != SearchReplace.Meathod.Normal;
				if (cbUse.Checked)
				{
					cbSearchMeathod.SelectedIndex = value == SearchReplace.Meathod.WildCard ? 0 : 1;
				}
			}
		}


		/// <summary>
		/// Which way to search.
		/// </summary>
		internal SearchReplace.Direction SearchDirection
		{
			// Up is reported only when its radio button is checked; otherwise Down is returned.
			get { return rbDirectionUp.Checked ? SearchReplace.Direction.Up : SearchReplace.Direction.Down; }
			set
			{
				rbDirectionUp.Checked = value == SearchReplace.Direction.Up;
				rbDirectionDown.Checked = value == SearchReplace.Direction.Down;
			}
		}


		/// <summary>
		/// Used to track when any settings that are persisted are changed.
		/// </summary>
		internal int ChangeVersion
		{
			get { return nChangeVersion; }
		}


		#endregion

		#region Private stuff

		/// <summary>
		/// Hides the replace bit so we can't see it.
		/// </summary>
		private void HideReplace()
		{
			// With the designer positions this is 56 - 32 = 24, the gap between the replace row
			// and the scope row.
			int nDifference = rbWholeDocument.Top - cbReplaceWith.Top;
			int nReplaceRow = cbReplaceWith.Top;

			this.lblReplaceWith.Visible = false;
			this.cbReplaceWith.Visible = false;
			this.btnReplace.Visible = false;
			this.btnReplaceAll.Visible = false;

			// Every form-level control whose top is at or below the replace row moves up 24. The
			// scope buttons go from 56 to 32, both group boxes from 76 to 52 (their child controls
			// move with them), and Close from 140 to 116. The hidden controls move too, while the
			// find row at 8 stays put.
			foreach (Control ctrlItem in Controls)
			{
				if ( ctrlItem.Top >= nReplaceRow )
				{
					ctrlItem.Top -= nDifference;
				}
			}
			// The form shrinks by the same amount, so the gap left by the removed row is not kept
			// at the bottom.
			this.Height -= nDifference;
		}

		/// <summary>
		/// Makes the find next and the replace buttons enabled or disabled depending on the state of the find what value.
		/// </summary>
		private void CheckControls()
		{
			// Any character counts, including spaces, so text made only of spaces enables the
			// buttons.
			bool bIsEnabled = ( cbFindWhat.Text.Length > 0 );
			btnFindNext.Enabled = bIsEnabled;
			btnReplace.Enabled = bIsEnabled;
			btnReplaceAll.Enabled = bIsEnabled;
		}

		#endregion

	}
}
