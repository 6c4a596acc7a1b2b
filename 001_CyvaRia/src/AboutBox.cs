/*
 * Shows a fixed-size about dialog with a logo, the product text from Misc.AppAboutTxt and an
 * optional link. Clicking the form, the logo or the close button closes it, and clicking the link
 * passes its text to Process.Start.
 */
namespace CyvaRia;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using CyvaRia.Properties;

public sealed class AboutBox : Form
{
    private PictureBox pictureBox;
    private Button cancelButton;
    private Label aboutVersion;
    private Label label1;
    private LinkLabel aboutLink;

    public Image Logo
    {
        get => pictureBox.Image;
        set => pictureBox.Image = value;
    }

    public string Url
    {
        // A hidden link reads back as an empty string, whatever text it still holds.
        get => !aboutLink.Visible ? "" : aboutLink.Text;

        set
        {
            aboutLink.Text = value ?? "";
            // Null or empty hides the link, so the getter then returns "".
            aboutLink.Visible = !string.IsNullOrEmpty(value);
        }
    }

    public AboutBox()
    {
        InitializeComponent();
        Text = Application.ProductName;
        pictureBox.Image = Resources.logo;
        aboutVersion.Text = Misc.AppAboutTxt;
        Url = "http://brivovo.example";
    }

    /// <summary>
    /// The close button is only 1x1 pixels, but it is the form's CancelButton, so Escape still
    /// closes the dialog.
    /// </summary>
    private void InitializeComponent()
    {
        this.pictureBox = new System.Windows.Forms.PictureBox();
        this.cancelButton = new System.Windows.Forms.Button();
        this.aboutVersion = new System.Windows.Forms.Label();
        this.aboutLink = new System.Windows.Forms.LinkLabel();
        this.label1 = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
        this.SuspendLayout();
        //
        // pictureBox
        //
        this.pictureBox.Location = new System.Drawing.Point(3, 8);
        this.pictureBox.Name = "pictureBox";
        this.pictureBox.Size = new System.Drawing.Size(306, 70);
        this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.pictureBox.TabIndex = 0;
        this.pictureBox.TabStop = false;
        this.pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
        //
        // cancelButton
        //
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.cancelButton.Location = new System.Drawing.Point(8, 264);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(1, 1);
        this.cancelButton.TabIndex = 1;
        this.cancelButton.Text = "Close";
        this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
        //
        // aboutVersion
        //
        this.aboutVersion.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.aboutVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.aboutVersion.Location = new System.Drawing.Point(3, 109);
        this.aboutVersion.Name = "aboutVersion";
        this.aboutVersion.Size = new System.Drawing.Size(306, 40);
        this.aboutVersion.TabIndex = 2;
        this.aboutVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        //
        // aboutLink
        //
        this.aboutLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.aboutLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.aboutLink.Location = new System.Drawing.Point(3, 164);
        this.aboutLink.Name = "aboutLink";
        this.aboutLink.Size = new System.Drawing.Size(306, 16);
        this.aboutLink.TabIndex = 3;
        this.aboutLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.aboutLink.Visible = false;
        this.aboutLink.VisitedLinkColor = System.Drawing.Color.Blue;
        this.aboutLink.Click += new System.EventHandler(this.aboutLink_Click);
        //
        // label1
        //
        this.label1.AutoSize = true;
        this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label1.Location = new System.Drawing.Point(118, 81);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(77, 15);
        this.label1.TabIndex = 4;
        this.label1.Text = "BrivoVo";
        //
        // AboutBox
        //
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.BackColor = System.Drawing.SystemColors.Control;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(312, 184);
        this.ControlBox = false;
        this.Controls.Add(this.label1);
        this.Controls.Add(this.aboutLink);
        this.Controls.Add(this.aboutVersion);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.pictureBox);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "AboutBox";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "About";
        this.Click += new System.EventHandler(this.About_Click);
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void About_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void pictureBox_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void aboutLink_Click(object sender, EventArgs e)
    {
        _ = Process.Start(aboutLink.Text);
    }
}
