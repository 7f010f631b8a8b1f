/*
 * Shows a dialog that lists documents as checked rows so the user can choose which ones an action
 * applies to. A caller sets Message and ActionVerb, adds columns with property paths, then adds
 * documents, because a row only fills cells for the columns present when it is added. Each column
 * header's Tag holds a dot-separated property path that is resolved by reflection against every
 * document, and each row's Tag keeps the document itself. After the dialog closes, the
 * DialogResult is Yes for act all or selected, No for none and Cancel for cancel, and
 * GetActionDocuments returns the documents on checked rows.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Dialogs
{
    public class MultiDocumentAction_Dialog : Form
    {
        public MultiDocumentAction_Dialog()
        {
            InitializeComponent();
        }

        // properties ////////////////////////////////////////////////////
        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        /// <summary>
        /// Setting the current value again skips the relabel, so the designer's placeholder texts
        /// stay until a different verb is set.
        /// </summary>
        public string ActionVerb{
            get
            {
                return m_strActionVerb;
            }
            set
            {
                if (!object.Equals(m_strActionVerb, value))
                {
                    m_strActionVerb = value;
                    UpdateLabels();
                }
            }
        }
        private string m_strActionVerb = string.Empty;

        //  public methods ////////////////////////////////////////////
        public void AddColumn(string strName, string strPropertyPath)
        {
            Column_Add(strName, strPropertyPath);
        }

        /// <summary>
        /// Removes rows only; columns and their property paths stay, so documents can be added
        /// again straight away.
        /// </summary>
        public void ClearDocument()
        {
            lvDocuments.Items.Clear();
        }

        public void AddDocument(object objDocument)
        {
            Row_Add(objDocument);
        }

        public void AddDocuments(object[] aobjDocuments)
        {
            for (int d = 0; d < aobjDocuments.Length; d++)
            {
                Row_Add(aobjDocuments[d]);
            }
        }

        /// <summary>
        /// Order follows the list view's checked items, which sort ascending by first-column text
        /// rather than by insertion order; an empty array comes back when nothing is checked.
        /// </summary>
        public object[] GetActionDocuments()
        {
            object[] aobjResult = new object[lvDocuments.CheckedItems.Count];

            for (int d = 0; d < lvDocuments.CheckedItems.Count; d++)
            {
                aobjResult[d] = lvDocuments.CheckedItems[d].Tag;
            }

            return aobjResult;
        }

        // events ///////////////////////////////
        private void MultiDocumentAction_Dialog_Load(object sender, EventArgs e)
        {
            UpdateSizes();
            UpdateGUI();
            // Runs after sizing so the columns fit the cell texts that the rows already hold.
            lvDocuments.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        private void MultiDocumentAction_Dialog_Resize(object sender, EventArgs e)
        {
            UpdateSizes();
        }

        private void lvDocuments_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateGUI();
        }

        private void btnActAll_Click(object sender, EventArgs e)
        {
            // Acting on all acts on every document, checked or not.
            foreach (ListViewItem lviItem in lvDocuments.Items) lviItem.Checked = true;
            this.Close();
        }

        private void btnActSelected_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checked rows are left as they are, so GetActionDocuments can still return documents;
        /// only the No result marks this choice.
        /// </summary>
        private void btnActNone_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // private methods /////////////////////////////////////////
        private void UpdateGUI()
        {
            int nCountAll = lvDocuments.Items.Count;
            int nCountSelected = lvDocuments.CheckedItems.Count;

            // The None and Cancel buttons stay enabled even when the list is empty.
            btnActAll.Enabled = nCountAll > 0;
            btnActSelected.Enabled = nCountSelected > 0;
        }

        private void UpdateSizes()
        {
            // Measures the message wrapped at the label's width. For example, a measured height of
            // 30 gives a label height of 36, so the label ends at 49, the list starts at 53 and is
            // 181 - 49 - 8 = 124 high, which leaves 4 pixels above the buttons.
            Graphics g = lblMessage.CreateGraphics();
            SizeF szfMessageLabel = g.MeasureString(lblMessage.Text, lblMessage.Font, lblMessage.Width);
            g.Dispose();

            lblMessage.Height = (int)(szfMessageLabel.Height * 1.2);
            lvDocuments.Top = lblMessage.Bottom + 4;
            lvDocuments.Height = btnActAll.Top - lblMessage.Bottom - 8;
        }

        private void UpdateLabels()
        {
            this.Text = m_strActionVerb + " Multiple Documents";
            btnActAll.Text = m_strActionVerb + " All";
            btnActSelected.Text = m_strActionVerb + " Selected";
            btnActNone.Text = m_strActionVerb + " None";
        }

        /// <summary>
        /// A name that already exists reuses its column and only replaces the property path.
        /// </summary>
        public ColumnHeader Column_Add(string strName, string strPropertyPath)
        {
            ColumnHeader chdrResult = lvDocuments.Columns[strName];
            if (chdrResult == null)
            {
                chdrResult = new ColumnHeader();
                chdrResult.Text = strName;
                chdrResult.Name = strName;
                lvDocuments.Columns.Add(chdrResult);
            }
            if (chdrResult != null)
            {
                chdrResult.Tag = strPropertyPath;
            }
            return chdrResult;
        }

        /// <summary>
        /// New rows start checked, so an untouched dialog acts on every document.
        /// </summary>
        public void Row_Add(object objValue)
        {
            ListViewItem lviNew = new ListViewItem();

            for (int d = 0; d < lvDocuments.Columns.Count; d++)
            {
                ColumnHeader chdrCurr = lvDocuments.Columns[d];
                // A null final value makes ToString throw, and then the row is not added.
                string strValue = PropertyPathToValue(objValue, (string)chdrCurr.Tag).ToString();
                if (d == 0)
                {
                    lviNew.Text = strValue;
                }
                else
                {
                    lviNew.SubItems.Add(strValue);
                }
            }

            lviNew.Checked = true;
            lviNew.Tag = objValue;

            lvDocuments.Items.Add(lviNew);
        }

        /// <summary>
        /// Reads each path segment as a public property on the runtime type of the current value.
        /// For example, "Owner.Name" reads Owner from the document, then Name from that. A missing
        /// property or a null value midway throws, and the catch rethrows it to the caller.
        /// </summary>
        public object PropertyPathToValue(object objSource, string strPath)
        {
            object objResult = objSource;
            string[] astrPathToken = null;

            try
            {
                astrPathToken = strPath.Split('.');
                for (int d = 0; d < astrPathToken.Length; d++)
                {
                    objResult = objResult.GetType().GetProperty(astrPathToken[d]).GetValue(objResult, null);
                }
            }
            catch
            {
                objResult = null;
                throw;
            }

            return objResult;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private IContainer components;

        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnActAll = new System.Windows.Forms.Button();
            this.btnActSelected = new System.Windows.Forms.Button();
            this.btnActNone = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lvDocuments = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(323, 181);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(97, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnActAll
            // 
            this.btnActAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnActAll.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnActAll.Location = new System.Drawing.Point(14, 181);
            this.btnActAll.Name = "btnActAll";
            this.btnActAll.Size = new System.Drawing.Size(97, 23);
            this.btnActAll.TabIndex = 2;
            this.btnActAll.Text = "#Act# All";
            this.btnActAll.UseVisualStyleBackColor = true;
            this.btnActAll.Click += new System.EventHandler(this.btnActAll_Click);
            // 
            // btnActSelected
            // 
            this.btnActSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnActSelected.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnActSelected.Location = new System.Drawing.Point(117, 181);
            this.btnActSelected.Name = "btnActSelected";
            this.btnActSelected.Size = new System.Drawing.Size(97, 23);
            this.btnActSelected.TabIndex = 3;
            this.btnActSelected.Text = "#Act# Selected";
            this.btnActSelected.UseVisualStyleBackColor = true;
            this.btnActSelected.Click += new System.EventHandler(this.btnActSelected_Click);
            // 
            // btnActNone
            // 
            this.btnActNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnActNone.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnActNone.Location = new System.Drawing.Point(220, 181);
            this.btnActNone.Name = "btnActNone";
            this.btnActNone.Size = new System.Drawing.Size(97, 23);
            this.btnActNone.TabIndex = 4;
            this.btnActNone.Text = "#Act# None";
            this.btnActNone.UseVisualStyleBackColor = true;
            this.btnActNone.Click += new System.EventHandler(this.btnActNone_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Location = new System.Drawing.Point(12, 13);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(408, 45);
            this.lblMessage.TabIndex = 5;
            this.lblMessage.Text = "-";
            // 
            // lvDocuments
            // 
            this.lvDocuments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvDocuments.CheckBoxes = true;
            this.lvDocuments.FullRowSelect = true;
            this.lvDocuments.Location = new System.Drawing.Point(14, 61);
            this.lvDocuments.Name = "lvDocuments";
            this.lvDocuments.Size = new System.Drawing.Size(406, 114);
            this.lvDocuments.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvDocuments.TabIndex = 6;
            this.lvDocuments.UseCompatibleStateImageBehavior = false;
            this.lvDocuments.View = System.Windows.Forms.View.Details;
            this.lvDocuments.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvDocuments_ItemChecked);
            // 
            // MultiDocumentAction_Dialog
            // 
            this.AcceptButton = this.btnActAll;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(432, 216);
            this.Controls.Add(this.lvDocuments);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnActNone);
            this.Controls.Add(this.btnActSelected);
            this.Controls.Add(this.btnActAll);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(440, 250);
            this.Name = "MultiDocumentAction_Dialog";
            this.ShowIcon = false;
            this.Text = "#Act# Multiple Documents";
            this.Resize += new System.EventHandler(this.MultiDocumentAction_Dialog_Resize);
            this.Load += new System.EventHandler(this.MultiDocumentAction_Dialog_Load);
            this.ResumeLayout(false);

        }

        private Button btnCancel;
        private Button btnActAll;
        private Button btnActSelected;
        private Button btnActNone;
        private Label lblMessage;
        private ListView lvDocuments;
        #endregion
    }
}
