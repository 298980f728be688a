/*
 * Shows the license agreement text in a rich text box with Decline and Accept buttons. Because the
 * buttons carry the Cancel and OK dialog results, a form opened with ShowDialog closes on either
 * click and returns which one was chosen.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Timing
{
    public partial class EULA : Form
    {
        public EULA()
        {
            InitializeComponent();
        }
    }

    partial class EULA
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container only on explicit disposal, before the
            // base form frees its own handles.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new Button();
            button2 = new Button();
            richTextBox1 = new RichTextBox();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button1.DialogResult = DialogResult.OK;
            button1.Location = new Point(397, 426);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 1;
            button1.Text = "Accept";
            button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new Point(316, 426);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 2;
            button2.Text = "Decline";
            button2.UseVisualStyleBackColor = true;
            // 
            // richTextBox1
            // 
            richTextBox1.Location = new Point(12, 12);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.Size = new Size(460, 408);
            richTextBox1.TabIndex = 3;
            richTextBox1.Text = "This copy of SelbeBex Timing, LiveTiming, and Announcer (\"Software Product\") and accompanying documentation is licensed and not sold. This Software Product is protected by copyright laws and treaties, as well as laws and treaties related to other forms of intellectual property. SelbeBex Software, LLC or its subsidiaries, affiliates, and suppliers (collectively, \"Licensor\") own intellectual property rights in the Software Product. The Licensee's (\"you\" or \"your\") license to download, use, copy, or change the Software Product is subject to these rights and to all the terms and conditions of this End User License Agreement (\"Agreement\").\n\nAcceptance. YOU ACCEPT AND AGREE TO BE BOUND BY THE TERMS OF THIS AGREEMENT  BY SELECTING THE \"ACCEPT\" OPTION AND DOWNLOADING THE SOFTWARE PRODUCT OR BY INSTALLING, USING, OR COPYING THE SOFTWARE PRODUCT. YOU MUST AGREE TO ALL OF THE TERMS OF THIS AGREEMENT BEFORE YOU WILL BE ALLOWED TO DOWNLOAD THE SOFTWARE PRODUCT. IF YOU DO NOT AGREE TO ALL OF THE TERMS OF THIS AGREEMENT, YOU MUST SELECT \"DECLINE\" AND YOU MUST NOT INSTALL, USE, OR COPY THE SOFTWARE PRODUCT.\n\nLicense Grant. This Agreement entitles you to install and use one copy of the Software Product. In addition, you may make one archival copy of the Software Product. The archival copy must be on a storage medium other than a hard drive, and may only be used for the reinstallation of the Software Product. This Agreement does not permit the installation or use of multiple copies of the Software Product, or the installation of the Software Product on more than one computer at any given time, on a system that allows shared use of applications, on a multi-user network, or on any configuration or system of computers that allows multiple users. Multiple copies or installations are only allowed if you obtain an appropriate licensing agreement for each user and each copy of the Software Product. For further information regarding multiple copy licensing of the Software Product, please contact:\n\nRepresentative Name: Alex Carter\n\nEmail: licensing@example.com\n\nRestrictions on Transfer. Without first obtaining the express written consent of the Licensor, you may not assign your rights and obligations under this Agreement, or redistribute, encumber, sell, rent, lease, sublicense, or otherwise transfer your rights to the Software Product.\n\nRestrictions on Use. You may not use, copy, or install the Software Product on any system with more than one computer, or permit the use, copying, or installation of the Software Product by more than one user or on more than one computer. If you hold multiple, validly licensed copies, you may not use, copy, or install the Software Product on any system with more than the number of computers permitted by license, or permit the use, copying, or installation by more users, or on more computers than the number permitted by license.\n\nYou may not decompile, \"reverse-engineer\", disassemble, or otherwise attempt to derive the source code for the Software Product.\n\nYou may not use the database portion of the Software Product in connection with any software other than the Software Product.\n\nRestrictions on Alteration. You may not modify the Software Product or create any derivative work of the Software Product or its accompanying documentation. Derivative works include but are not limited to translations. You may not alter any files or libraries in any portion of the Software Product. You may not reproduce the database portion or create any tables or reports relating to the database portion.\n\nRestrictions on Copying. You may not copy any part of the Software Product except to the extent that licensed use inherently demands the creation of a temporary copy stored in computer memory and not permanently affixed on a storage medium. You may make one archival copy, which must be stored on a medium other than a computer hard drive.\n\nDisclaimer of Warranties and Limitation of Liability. UNLESS OTHERWISE EXPLICITLY AGREED TO IN WRITING BY THE LICENSOR, THE LICENSOR MAKES NO OTHER WARRANTIES, EXPRESS OR IMPLIED, IN FACT OR IN LAW, INCLUDING, BUT NOT LIMITED TO, ANY IMPLIED WARRANTIES OF MERCHANTABILITY OR FITNESS FOR A PARTICULAR PURPOSE OTHER THAN AS SET FORTH IN THIS AGREEMENT OR IN THE LIMITED WARRANTY DOCUMENTS PROVIDED WITH THE SOFTWARE PRODUCT.\n\nThe Licensor makes no warranty that the Software Product will meet your requirements or operate under your specific conditions of use. The Licensor makes no warranty that operation of the Software Product will be secure, error-free, or free from interruption. YOU MUST DETERMINE WHETHER THE SOFTWARE PRODUCT SUFFICIENTLY MEETS YOUR REQUIREMENTS FOR SECURITY AND UNINTERRUPTABILITY. YOU BEAR SOLE RESPONSIBILITY AND ALL LIABILITY FOR ANY LOSS INCURRED DUE TO THE FAILURE OF THE SOFTWARE PRODUCT TO MEET YOUR REQUIREMENTS. THE LICENSOR WILL NOT, UNDER ANY CIRCUMSTANCES, BE RESPONSIBLE OR LIABLE FOR THE LOSS OF DATA ON ANY COMPUTER OR INFORMATION STORAGE DEVICE.\n\nUNDER NO CIRCUMSTANCES SHALL THE LICENSOR, ITS DIRECTORS, OFFICERS, EMPLOYEES OR AGENTS BE LIABLE TO YOU OR ANY OTHER PARTY FOR INDIRECT, CONSEQUENTIAL, SPECIAL, INCIDENTAL, PUNITIVE, OR EXEMPLARY DAMAGES OF ANY KIND (INCLUDING LOST REVENUES OR PROFITS OR LOSS OF BUSINESS) RESULTING FROM THIS AGREEMENT, OR FROM THE FURNISHING, PERFORMANCE, INSTALLATION, OR USE OF THE SOFTWARE PRODUCT, WHETHER DUE TO A BREACH OF CONTRACT, BREACH OF WARRANTY, OR THE NEGLIGENCE OF THE LICENSOR OR ANY OTHER PARTY, EVEN IF THE LICENSOR IS ADVISED BEFOREHAND OF THE POSSIBILITY OF SUCH DAMAGES. TO THE EXTENT THAT THE APPLICABLE JURISDICTION LIMITS THE LICENSOR'S ABILITY TO DISCLAIM ANY IMPLIED WARRANTIES, THIS DISCLAIMER SHALL BE EFFECTIVE TO THE MAXIMUM EXTENT PERMITTED.\n\nLimitation of Remedies and Damages. Your remedy for a breach of this Agreement or of any warranty included in this Agreement is the correction or replacement of the Software Product. Selection of whether to correct or replace shall be solely at the discretion of the Licensor. The Licensor reserves the right to substitute a functionally equivalent copy of the Software Product as a replacement. If the Licensor is unable to provide a replacement or substitute Software Product or corrections to the Software Product, your sole alternate remedy shall be a refund of the purchase price for the Software Product, exclusive of any costs for shipping and handling.\n\nYou agree to indemnify and hold the Licensor harmless from all claims, judgments, liabilities, expenses, or costs arising from your breach of this Agreement and/or acts or omissions.\n\nAlternative Dispute Resolution. The parties will attempt to resolve any dispute arising out of or relating to this Agreement through friendly negotiations among the parties. If the matter is not resolved by negotiation, the parties will resolve the dispute using the below Alternative Dispute Resolution (\"ADR\") procedure.\n\nIf any controversies, claims, or disputes arising out of or relating to this Agreement cannot be resolved through negotiation, the parties agree to try in good faith to settle the dispute by mediation in accordance with any statutory rules of mediation.\n\nSeverability. If any provision of this Agreement shall be held to be invalid, illegal, or unenforceable for any reason, the remaining provisions shall continue to be valid and enforceable. If a court finds that any provision of this Agreement is invalid, illegal, or unenforceable, but that by limiting such provision, it will become valid, legal, and enforceable, then such provision shall be deemed to be written, construed, and enforced as so limited.\n\nEntire Agreement. This Agreement contains the entire agreement of the parties with respect to the subject matter contained herein. No other promises, warranties, representations, agreements, or understandings, whether oral or written, exist concerning this subject matter. This Agreement supersedes any previous or simultaneous oral or written promises, warranties, representations, agreements, or conditions between the parties.\n\nWaiver. The failure of either party to enforce any provision of this Agreement shall not be construed as a waiver or limitation of that party's right to subsequently enforce and compel strict compliance with every provision of this Agreement.\n\nGoverning Law. This Agreement shall be governed by the laws of Colorado.\n\nAttorneys' Fees. If a legal suit, action, or proceeding, including arbitration, is brought by any party to enforce or to interpret any provision of this Agreement, the prevailing party will be entitled to recover, in addition to any other damages awarded, all costs associated with conducting the suit, action, proceeding, or arbitration and reasonable attorneys' fees.\r\n";
            // 
            // EULA
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 461);
            Controls.Add(richTextBox1);
            Controls.Add(button2);
            Controls.Add(button1);
            Name = "EULA";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "EULA";
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Accept, wired to DialogResult.OK.
        /// </summary>
        private Button button1;
        /// <summary>
        /// Decline, wired to DialogResult.Cancel.
        /// </summary>
        private Button button2;
        private RichTextBox richTextBox1;
    }
}
