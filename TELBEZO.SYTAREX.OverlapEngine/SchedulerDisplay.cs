/*
 * A COM-visible user control that puts a strip of view settings above an OverlapEngineDisplay and
 * forwards every change to it. Register and Unregister are the COM registration hooks and pass the
 * type to ComRegistration. The constructor builds the controls and writes the assembly's manifest
 * resource names to the trace output. It then calls Init, which binds the choice lists and copies
 * the starting zoom and label setting into the display. OverlapStatusXml reads and writes the
 * display's status text directly, so invalid XML surfaces as the display's XmlException.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TELBEZO.SYTAREX.OverlapEngine
{
	[ProgId("telbezoColeDisplay.SchedulerDisplay")]
	[ComDefaultInterface(typeof(ISchedulerDisplay))]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("4EAFD695-4ADB-472e-8541-94814D2F037A")]
	[ToolboxBitmap(typeof(SchedulerDisplay), "Packed16x16.bmp")]
	[ComVisible(true)]
	public class SchedulerDisplay : System.Windows.Forms.UserControl, ISchedulerDisplay
	{
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[ComRegisterFunction]
		static void Register(Type t)
		{
			ComRegistration.RegisterControl(t);
		}
		[ComUnregisterFunction]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		static void Unregister(Type t)
		{
			ComRegistration.UnregisterControl(t);
		}
		private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.GroupBox groupViewControl;
		private System.Windows.Forms.Label lblZoomFactor;
		private System.Windows.Forms.Label lblDrawMode;
		private System.Windows.Forms.ComboBox cboZoom;
		private System.Windows.Forms.ComboBox cboDrawMode;
		private System.Windows.Forms.CheckBox chkShowLabels;
		private System.Windows.Forms.CheckBox chkShowCurrentTime;
		private TELBEZO.SYTAREX.OverlapEngine.OverlapEngineDisplay overlapEngineDisplay;
		private System.ComponentModel.Container components;

		/// <summary>
		/// Zoom choices in pixels per second; Init selects 2.0, which matches the display's
		/// starting zoom.
		/// </summary>
		readonly float[] zoomFactor = new[] { 0.25f, 0.33f, 0.5f, 0.66f, 0.8f, 1.0f, 1.25f, 1.5f, 2.0f, 2.5f, 3.0f };
		public SchedulerDisplay()
		{
			InitializeComponent();
			string[] names = GetType().Assembly.GetManifestResourceNames();
			foreach (string s in names)
			{
				System.Diagnostics.Trace.WriteLine(s);
			}
			Init();
		}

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
		/// <summary>
		/// The splitter is fixed at 55 px so the settings strip keeps its height while the display
		/// fills the rest. The display starts with ShowLabels false while the box is checked, and
		/// Init brings them into line.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.groupViewControl = new System.Windows.Forms.GroupBox();
			this.chkShowCurrentTime = new System.Windows.Forms.CheckBox();
			this.lblDrawMode = new System.Windows.Forms.Label();
			this.cboDrawMode = new System.Windows.Forms.ComboBox();
			this.chkShowLabels = new System.Windows.Forms.CheckBox();
			this.lblZoomFactor = new System.Windows.Forms.Label();
			this.cboZoom = new System.Windows.Forms.ComboBox();
			this.overlapEngineDisplay = new TELBEZO.SYTAREX.OverlapEngine.OverlapEngineDisplay();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.groupViewControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer.IsSplitterFixed = true;
			this.splitContainer.Location = new System.Drawing.Point(0, 0);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.groupViewControl);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.overlapEngineDisplay);
			this.splitContainer.Size = new System.Drawing.Size(824, 260);
			this.splitContainer.SplitterDistance = 55;
			this.splitContainer.TabIndex = 6;
			// 
			// groupViewControl
			// 
			this.groupViewControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupViewControl.Controls.Add(this.chkShowCurrentTime);
			this.groupViewControl.Controls.Add(this.lblDrawMode);
			this.groupViewControl.Controls.Add(this.cboDrawMode);
			this.groupViewControl.Controls.Add(this.chkShowLabels);
			this.groupViewControl.Controls.Add(this.lblZoomFactor);
			this.groupViewControl.Controls.Add(this.cboZoom);
			this.groupViewControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupViewControl.Location = new System.Drawing.Point(3, 3);
			this.groupViewControl.Name = "groupViewControl";
			this.groupViewControl.Size = new System.Drawing.Size(818, 50);
			this.groupViewControl.TabIndex = 6;
			this.groupViewControl.TabStop = false;
			this.groupViewControl.Text = "View Control";
			// 
			// chkShowCurrentTime
			// 
			this.chkShowCurrentTime.AutoSize = true;
			this.chkShowCurrentTime.Location = new System.Drawing.Point(441, 19);
			this.chkShowCurrentTime.Name = "chkShowCurrentTime";
			this.chkShowCurrentTime.Size = new System.Drawing.Size(131, 19);
			this.chkShowCurrentTime.TabIndex = 10;
			this.chkShowCurrentTime.Text = "Show Current Time";
			this.chkShowCurrentTime.UseVisualStyleBackColor = true;
			this.chkShowCurrentTime.CheckedChanged += new System.EventHandler(this.chkShowCurrentTimeCheckedChanged);
			// 
			// lblDrawMode
			// 
			this.lblDrawMode.AutoSize = true;
			this.lblDrawMode.Location = new System.Drawing.Point(266, 20);
			this.lblDrawMode.Name = "lblDrawMode";
			this.lblDrawMode.Size = new System.Drawing.Size(74, 15);
			this.lblDrawMode.TabIndex = 9;
			this.lblDrawMode.Text = "Draw Mode:";
			// 
			// cboDrawMode
			// 
			this.cboDrawMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDrawMode.FormattingEnabled = true;
			this.cboDrawMode.Location = new System.Drawing.Point(346, 17);
			this.cboDrawMode.Name = "cboDrawMode";
			this.cboDrawMode.Size = new System.Drawing.Size(80, 23);
			this.cboDrawMode.TabIndex = 8;
			this.cboDrawMode.SelectedIndexChanged += new System.EventHandler(this.cboDrawModeSelectedIndexChanged);
			// 
			// chkShowLabels
			// 
			this.chkShowLabels.AutoSize = true;
			this.chkShowLabels.Checked = true;
			this.chkShowLabels.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkShowLabels.Location = new System.Drawing.Point(163, 19);
			this.chkShowLabels.Name = "chkShowLabels";
			this.chkShowLabels.Size = new System.Drawing.Size(97, 19);
			this.chkShowLabels.TabIndex = 7;
			this.chkShowLabels.Text = "Show Labels";
			this.chkShowLabels.UseVisualStyleBackColor = true;
			this.chkShowLabels.CheckedChanged += new System.EventHandler(this.chkShowLabelsCheckedChanged);
			// 
			// lblZoomFactor
			// 
			this.lblZoomFactor.AutoSize = true;
			this.lblZoomFactor.Location = new System.Drawing.Point(6, 20);
			this.lblZoomFactor.Name = "lblZoomFactor";
			this.lblZoomFactor.Size = new System.Drawing.Size(79, 15);
			this.lblZoomFactor.TabIndex = 5;
			this.lblZoomFactor.Text = "Zoom Factor:";
			// 
			// cboZoom
			// 
			this.cboZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboZoom.FormattingEnabled = true;
			this.cboZoom.Location = new System.Drawing.Point(92, 17);
			this.cboZoom.Name = "cboZoom";
			this.cboZoom.Size = new System.Drawing.Size(52, 23);
			this.cboZoom.TabIndex = 4;
			this.cboZoom.SelectedValueChanged += new System.EventHandler(this.cboZoomSelectedValueChanged);
			// 
			// overlapEngineDisplay
			// 
			this.overlapEngineDisplay.AutoScroll = true;
			this.overlapEngineDisplay.BackColor = System.Drawing.Color.Black;
			this.overlapEngineDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.overlapEngineDisplay.DrawMode = TELBEZO.SYTAREX.OverlapEngine.DrawMode.Packed;
			this.overlapEngineDisplay.Location = new System.Drawing.Point(0, 0);
			this.overlapEngineDisplay.Name = "overlapEngineDisplay";
			this.overlapEngineDisplay.OverlapStatus = null;
			this.overlapEngineDisplay.ShowCurrentTime = false;
			this.overlapEngineDisplay.ShowLabels = false;
			this.overlapEngineDisplay.Size = new System.Drawing.Size(824, 201);
			this.overlapEngineDisplay.TabIndex = 0;
			this.overlapEngineDisplay.Text = "overlapEngineDisplay1";
			this.overlapEngineDisplay.ZoomFactor = 2F;
			// 
			// SchedulerDisplay
			// 
			this.Controls.Add(this.splitContainer);
			this.Name = "SchedulerDisplay";
			this.Size = new System.Drawing.Size(824, 260);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.groupViewControl.ResumeLayout(false);
			this.groupViewControl.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Assigning DataSource fills each list. The explicit selections and the final ZoomFactor
		/// and ShowLabels assignments make the display match the controls whether or not the change
		/// events fired during binding.
		/// </summary>
		private void Init()
		{
			cboZoom.DataSource = zoomFactor;
			// The boxed 2.0f equals the array's 2.0f entry, so the ninth choice is selected.
			cboZoom.SelectedItem = 2.0f;
			cboDrawMode.DataSource = Enum.GetValues(typeof(DrawMode));
			cboDrawMode.SelectedItem = DrawMode.Packed;
			overlapEngineDisplay.ShowLabels = chkShowLabels.Checked;
			overlapEngineDisplay.ZoomFactor = Convert.ToSingle(cboZoom.SelectedItem);
		}

		#region Public Properties

		public string OverlapStatusXml
		{
			get { return overlapEngineDisplay.OverlapStatus; }
			set
			{
				overlapEngineDisplay.OverlapStatus = value;
			}
		}

		#endregion

		private void cboZoomSelectedValueChanged(object sender,EventArgs e)
		{
			overlapEngineDisplay.ZoomFactor = Convert.ToSingle(cboZoom.SelectedItem);
		}

		private void chkShowLabelsCheckedChanged(object sender,EventArgs e)
		{
			overlapEngineDisplay.ShowLabels = chkShowLabels.Checked;
		}

		private void cboDrawModeSelectedIndexChanged(object sender,EventArgs e)
		{
			// SelectedItem is a boxed DrawMode because the list was bound to Enum.GetValues.
			overlapEngineDisplay.DrawMode = (DrawMode)cboDrawMode.SelectedItem;
		}

		private void chkShowCurrentTimeCheckedChanged(object sender,EventArgs e)
		{
			overlapEngineDisplay.ShowCurrentTime = chkShowCurrentTime.Checked;
		}
	}

	[Serializable]
	[ComVisible(false)]
	public class ComRegistrationException : Exception
	{
		public ComRegistrationException() {}
		public ComRegistrationException(string message,Exception inner) : base(message,inner) {}
	}
}
