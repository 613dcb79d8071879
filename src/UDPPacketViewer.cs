/*
 * Form that shows the latest UDP state variable readings. Update stores each reading in a
 * dictionary keyed by name. The grid is rebuilt from that dictionary only when Show is clicked,
 * and Clear empties both the grid and the dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    public class UDPPacketViewer : Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this._Grid = new System.Windows.Forms.DataGridView();
            this.Valid = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._BtnShow = new System.Windows.Forms.Button();
            this._BtnClear = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._Grid)).BeginInit();
            this.SuspendLayout();
            // 
            // _Grid
            // 
            this._Grid.AllowUserToAddRows = false;
            this._Grid.AllowUserToDeleteRows = false;
            this._Grid.AllowUserToResizeRows = false;
            this._Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._Grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._Grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Valid,
            this.ID,
            this.Value});
            this._Grid.Cursor = System.Windows.Forms.Cursors.Arrow;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this._Grid.DefaultCellStyle = dataGridViewCellStyle1;
            this._Grid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this._Grid.Location = new System.Drawing.Point(0, 0);
            this._Grid.MultiSelect = false;
            this._Grid.Name = "_Grid";
            this._Grid.ReadOnly = true;
            this._Grid.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._Grid.RowHeadersVisible = false;
            this._Grid.RowTemplate.Height = 18;
            this._Grid.RowTemplate.ReadOnly = true;
            this._Grid.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this._Grid.Size = new System.Drawing.Size(282, 513);
            this._Grid.TabIndex = 0;
            // 
            // Valid
            // 
            this.Valid.HeaderText = "Valid";
            this.Valid.Name = "Valid";
            this.Valid.ReadOnly = true;
            this.Valid.Width = 35;
            // 
            // ID
            // 
            this.ID.HeaderText = "Name";
            this.ID.Name = "ID";
            this.ID.ReadOnly = true;
            this.ID.Width = 120;
            // 
            // Value
            // 
            this.Value.HeaderText = "Value";
            this.Value.Name = "Value";
            this.Value.ReadOnly = true;
            this.Value.Width = 120;
            // 
            // _BtnShow
            // 
            this._BtnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._BtnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._BtnShow.Location = new System.Drawing.Point(129, 519);
            this._BtnShow.Name = "_BtnShow";
            this._BtnShow.Size = new System.Drawing.Size(125, 43);
            this._BtnShow.TabIndex = 1;
            this._BtnShow.Text = "Show";
            this._BtnShow.UseVisualStyleBackColor = true;
            this._BtnShow.Click += new System.EventHandler(this._BtnShow_Click);
            // 
            // _BtnClear
            // 
            this._BtnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._BtnClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._BtnClear.Location = new System.Drawing.Point(0, 519);
            this._BtnClear.Name = "_BtnClear";
            this._BtnClear.Size = new System.Drawing.Size(125, 43);
            this._BtnClear.TabIndex = 1;
            this._BtnClear.Text = "Clear";
            this._BtnClear.UseVisualStyleBackColor = true;
            this._BtnClear.Click += new System.EventHandler(this._BtnClear_Click);
            // 
            // UDPPacketViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(283, 562);
            this.ControlBox = false;
            this.Controls.Add(this._BtnClear);
            this.Controls.Add(this._BtnShow);
            this.Controls.Add(this._Grid);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.Name = "UDPPacketViewer";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UDP Input from VNIB";
            ((System.ComponentModel.ISupportInitialize)(this._Grid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView _Grid;
        private System.Windows.Forms.Button _BtnShow;
        private System.Windows.Forms.Button _BtnClear;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Valid;
        private System.Windows.Forms.DataGridViewTextBoxColumn ID;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;
        /// <summary>
        /// Latest reading for each state variable name. A later reading with the same name replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<string, UDPStateVariableData> _List;

        /// <summary>
        /// Set while Show rebuilds the grid. During that time Update drops readings instead of
        /// writing to _List while it is being enumerated.
        /// </summary>
        private bool _Updating;
        public UDPPacketViewer()
        {
            InitializeComponent();
            _List = new Dictionary<string, UDPStateVariableData>();
        }

        public void Update(UDPStateVariableData data)
        {
            if (_Updating)
                return;

            _List[data.UDPStateVariableName] = data;
        }

        private void _BtnShow_Click(object sender, EventArgs e)
        {
            try
            {
                if (_Updating)
                    return;

                _Updating = true;
                _Grid.Rows.Clear();
                foreach (UDPStateVariableData data in _List.Values)
                {
                    // Each row holds a checkbox that is ticked only for the Valid state, then the
                    // name, then the value.
                    _Grid.Rows.Add(
                        data.UDPStateVariableState == UDPStateVariableState.Valid,
                        data.UDPStateVariableName,
                        data.UDPStateVariableValue);
                }
            }
            catch { }
            finally
            {
                // Cleared in finally, so an exception during the rebuild, which the empty catch
                // swallows, does not leave Update dropping readings.
                _Updating = false;
            }
        }

        private void _BtnClear_Click(object sender, EventArgs e)
        {
            _Grid.Rows.Clear();
            _List.Clear();
        }
    }
}
