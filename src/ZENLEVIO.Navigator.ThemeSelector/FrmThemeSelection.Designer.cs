namespace ZENLEVIO.Navigator.ThemeSelector
{
    partial class FrmThemeSelection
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmThemeSelection));
            this.m_butto_CLose = new System.Windows.Forms.Button();
            this.m_button_OK = new System.Windows.Forms.Button();
            this.m_listBox_Themes = new System.Windows.Forms.ListBox();
            this.m_button_NoTheme = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_butto_CLose
            // 
            resources.ApplyResources(this.m_butto_CLose, "m_butto_CLose");
            this.m_butto_CLose.Name = "m_butto_CLose";
            this.m_butto_CLose.UseVisualStyleBackColor = true;
            this.m_butto_CLose.Click += new System.EventHandler(this.m_butto_Cancel_Click);
            // 
            // m_button_OK
            // 
            resources.ApplyResources(this.m_button_OK, "m_button_OK");
            this.m_button_OK.Name = "m_button_OK";
            this.m_button_OK.UseVisualStyleBackColor = true;
            this.m_button_OK.Click += new System.EventHandler(this.m_button_OK_Click);
            // 
            // m_listBox_Themes
            // 
            resources.ApplyResources(this.m_listBox_Themes, "m_listBox_Themes");
            this.m_listBox_Themes.FormattingEnabled = true;
            this.m_listBox_Themes.Name = "m_listBox_Themes";
            this.m_listBox_Themes.SelectedIndexChanged += new System.EventHandler(this.m_listBox_Themes_SelectedIndexChanged);
            this.m_listBox_Themes.DoubleClick += new System.EventHandler(this.m_listBox_Themes_DoubleClick);
            // 
            // m_button_NoTheme
            // 
            resources.ApplyResources(this.m_button_NoTheme, "m_button_NoTheme");
            this.m_button_NoTheme.Name = "m_button_NoTheme";
            this.m_button_NoTheme.UseVisualStyleBackColor = true;
            this.m_button_NoTheme.Click += new System.EventHandler(this.m_button_NoTheme_Click);
            // 
            // FrmThemeSelection
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_button_NoTheme);
            this.Controls.Add(this.m_listBox_Themes);
            this.Controls.Add(this.m_button_OK);
            this.Controls.Add(this.m_butto_CLose);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmThemeSelection";
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmThemeSelection_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button m_butto_CLose;
        private System.Windows.Forms.Button m_button_OK;
        private System.Windows.Forms.ListBox m_listBox_Themes;
        private System.Windows.Forms.Button m_button_NoTheme;
    }
}
