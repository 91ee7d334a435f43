namespace IxreNix.AuroraWinFormsControlsLibrary
{
    partial class FileNavigatorTreeView
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileNavigatorTreeView));
            this.MainTreeView = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.toggleNavigationBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // MainTreeView
            // 
            this.MainTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MainTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MainTreeView.ImageIndex = 0;
            this.MainTreeView.ImageList = this.imageList1;
            this.MainTreeView.Location = new System.Drawing.Point(0, 0);
            this.MainTreeView.Name = "MainTreeView";
            this.MainTreeView.SelectedImageIndex = 0;
            this.MainTreeView.Size = new System.Drawing.Size(282, 552);
            this.MainTreeView.TabIndex = 0;
            this.MainTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.MainTreeView_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "CE1.png");
            this.imageList1.Images.SetKeyName(1, "CE1X.png");
            this.imageList1.Images.SetKeyName(2, "CE2.png");
            this.imageList1.Images.SetKeyName(3, "CE2X.png");
            this.imageList1.Images.SetKeyName(4, "E1.png");
            this.imageList1.Images.SetKeyName(5, "E1X.png");
            this.imageList1.Images.SetKeyName(6, "E2.png");
            this.imageList1.Images.SetKeyName(7, "E2X.png");
            this.imageList1.Images.SetKeyName(8, "L1.png");
            this.imageList1.Images.SetKeyName(9, "L1X.png");
            this.imageList1.Images.SetKeyName(10, "L2.png");
            this.imageList1.Images.SetKeyName(11, "L2X.png");
            this.imageList1.Images.SetKeyName(12, "R1.png");
            this.imageList1.Images.SetKeyName(13, "R1X.png");
            this.imageList1.Images.SetKeyName(14, "R2.png");
            this.imageList1.Images.SetKeyName(15, "R2X.png");
            this.imageList1.Images.SetKeyName(16, "S1.png");
            this.imageList1.Images.SetKeyName(17, "S1X.png");
            this.imageList1.Images.SetKeyName(18, "S2.png");
            this.imageList1.Images.SetKeyName(19, "S2X.png");
            this.imageList1.Images.SetKeyName(20, "SR1.png");
            this.imageList1.Images.SetKeyName(21, "SR1X.png");
            this.imageList1.Images.SetKeyName(22, "SR2.png");
            this.imageList1.Images.SetKeyName(23, "SR2X.png");
            this.imageList1.Images.SetKeyName(24, "ts1.png");
            this.imageList1.Images.SetKeyName(25, "ts1X.png");
            this.imageList1.Images.SetKeyName(26, "ts2.png");
            this.imageList1.Images.SetKeyName(27, "ts2X.png");
            this.imageList1.Images.SetKeyName(28, "859737-201.png");
            this.imageList1.Images.SetKeyName(29, "invalid.png");
            this.imageList1.Images.SetKeyName(30, "GE.png");
            this.imageList1.Images.SetKeyName(31, "GS.png");
            this.imageList1.Images.SetKeyName(32, "IEA.png");
            this.imageList1.Images.SetKeyName(33, "ISA.png");
            this.imageList1.Images.SetKeyName(34, "SE.png");
            this.imageList1.Images.SetKeyName(35, "ST.png");
            // 
            // trackBar1
            // 
            this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBar1.LargeChange = 1;
            this.trackBar1.Location = new System.Drawing.Point(0, 550);
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(161, 45);
            this.trackBar1.TabIndex = 1;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // toggleNavigationBtn
            // 
            this.toggleNavigationBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.toggleNavigationBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toggleNavigationBtn.Location = new System.Drawing.Point(167, 558);
            this.toggleNavigationBtn.Name = "toggleNavigationBtn";
            this.toggleNavigationBtn.Size = new System.Drawing.Size(112, 34);
            this.toggleNavigationBtn.TabIndex = 2;
            this.toggleNavigationBtn.Text = "Toggle Navigation Style";
            this.toggleNavigationBtn.UseVisualStyleBackColor = true;
            this.toggleNavigationBtn.Click += new System.EventHandler(this.toggleNavigationBtn_Click);
            // 
            // FileNavigatorTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MainTreeView);
            this.Controls.Add(this.toggleNavigationBtn);
            this.Controls.Add(this.trackBar1);
            this.Name = "FileNavigatorTreeView";
            this.Size = new System.Drawing.Size(282, 595);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TreeView MainTreeView;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.Button toggleNavigationBtn;
    }
}
