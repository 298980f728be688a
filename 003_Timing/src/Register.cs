/*
 * Activates the program by deriving a request code from the Windows machine GUID and a stored id
 * GUID, then sending it with the machine and organization names to the registration server through
 * Validate.Transact. GenerateCode returns the code and also fills mHash as a side effect. The
 * click handler relies on that: it writes mHash to the user's registry as "key" only after a
 * "Success" reply, so GenerateCode must run before the reply is handled.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using System.Data;

using Microsoft.Win32;
using Npgsql;
using System.IO;

using System.Net.Http;
using System.Security.Cryptography;

namespace Timing
{
    public class Register : System.Windows.Forms.Form
    {

        private static readonly HttpClient gClient = new HttpClient();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox organization;
        private System.Windows.Forms.Button activate;

        /// <summary>
        /// Holds the 32-byte SHA-256 computed by the latest GenerateCode call; nothing is persisted
        /// until the server reports success.
        /// </summary>
        byte[] mHash;

        public Register()
        {
            InitializeComponent();
        }

        private string GenerateCode(string strS)
        {
            string HDD = "";
            // Opens the 64-bit view explicitly so MachineGuid is read from the native hive even
            // when the process runs as 32-bit.
            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            rk = rk.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");

            if (rk != null)
            {
                HDD = rk.GetValue("MachineGuid").ToString();
                rk.Close();
            }

            Guid gHDD = System.Guid.Parse(HDD);
            Guid gS = System.Guid.Parse(strS);

            byte[] aH = gHDD.ToByteArray();
            byte[] aS = gS.ToByteArray();

            // Each code byte is the complement of the XOR of the matching GUID bytes, e.g. 0x12
            // and 0x34 give 0x26, and 0x26 ^ 0xFF = 0xD9.
            byte[] aER = new byte[aH.Length];
            for (int i = 0; i < aH.Length; i++)
            {
                aER[i] = (byte) (aH[i] ^ aS[i] ^ 0xff);
            }

            Guid gER = new Guid(aER);

            // Concatenates 48 bytes in a fixed order: machine GUID, id GUID, then the derived
            // code; a different order yields a different hash.
            byte[] aN = new byte[aH.Length + aS.Length + aER.Length];

            System.Buffer.BlockCopy(aH, 0, aN, 0, aH.Length);
            System.Buffer.BlockCopy(aS, 0, aN, aH.Length, aS.Length);
            System.Buffer.BlockCopy(aER, 0, aN, aH.Length + aS.Length, aER.Length);


            SHA256 sha = SHA256.Create();

            mHash = sha.ComputeHash(aN);

            // Only the derived code is returned; the hash reaches the caller through mHash.
            return gER.ToString();
        }


        private void activate_Click(object sender, System.EventArgs e)
        {
            if (organization.Text.Length < 1)
            {
                System.Windows.Forms.MessageBox.Show("You must enter an organization name.", "Error");
                return;
            }

            // The id GUID comes from the current user's registry, defaulting to an empty string.
            string strS = (string) Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "id", "");

            string strR = GenerateCode(strS);

            // The organization name is stored before the server answers, so it stays in the
            // registry even if activation fails.
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "name", organization.Text);

            string strJson = "{\"Request\": \"Register\", \"Code\":\""+strR+"\", \"Machine\":\"" + System.Environment.MachineName + "\", \"Organization\": \"" + organization.Text + "\"}";

            dynamic jResult = Timing.Validate.Transact(strJson, strS, true);

            string strResult = "";

            // A null reply leaves strResult empty, which falls through to the communication error
            // at the end.
            if (jResult != null)
            {
                strResult = jResult.Result;
            }
            

            if (strResult == "Success")
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "key", mHash, RegistryValueKind.Binary);

                MessageBox.Show("You have successfully activated your software.", "Success!");
                this.Close();
                return;
            }
            else if (strResult == "Error")
            {
                // On an "Error" reply the server's Reason is shown and the form stays open for
                // another attempt.
                MessageBox.Show((string) jResult.Reason, "Error");
                return;
            }

            MessageBox.Show("There was a problem communicating with the registration server.", "Error");

        }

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
            this.label1 = new System.Windows.Forms.Label();
            this.organization = new System.Windows.Forms.TextBox();
            this.activate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 14);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Organization:";
            // 
            // organization
            // 
            this.organization.Location = new System.Drawing.Point(102, 10);
            this.organization.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.organization.Name = "organization";
            this.organization.Size = new System.Drawing.Size(332, 23);
            this.organization.TabIndex = 1;
            // 
            // activate
            // 
            this.activate.Location = new System.Drawing.Point(180, 40);
            this.activate.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.activate.Name = "activate";
            this.activate.Size = new System.Drawing.Size(88, 27);
            this.activate.TabIndex = 2;
            this.activate.Text = "Register";
            this.activate.UseVisualStyleBackColor = true;
            this.activate.Click += new System.EventHandler(this.activate_Click);
            // 
            // Register
            // 
            this.AcceptButton = this.activate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 81);
            this.Controls.Add(this.activate);
            this.Controls.Add(this.organization);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "Register";
            this.Text = "Register";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
