/*
 * Shows a drive-in-fault prompt that fills its parent and stores the user's choice in slot 0 of
 * the object array held by Result. BuildLayout preloads Cancel there, and each button click
 * overwrites that slot before the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ArchitectureLayer.Services;

using GUILibraryInterfaces.DialogBox;
using Nano3SystemServices.Properties;

namespace Nano3SystemServices.Common.DriveInFaultDialogBox
{
    public partial class DriveInFaultAskToContinueDialogBox : PSDialogBoxGeneric
    {
        public enum ResultDialogBox
        {
            Cancel = 0,
            Continue,
            ResetToFactorySettings
        }

        public DriveInFaultAskToContinueDialogBox()
        {
            InitializeComponent();

            Dock = System.Windows.Forms.DockStyle.Fill;

            Title = Resources.TITLE_DRIVE_IN_FAULT_ASK_TO_CONTINUE;
            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint (e);

            //Dessin du 3D en bas de page
            ControlPaint.DrawBorder3D(e.Graphics, 0, Height - 50, Width, Height - 50, Border3DStyle.Etched,Border3DSide.Top);
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            // Both buttons share this handler, so the sender decides the stored value; any other
            // sender leaves slot 0 as it was and still closes the dialog.
            if (sender == btReset)
            {
                ((object[])Result)[0] = ResultDialogBox.ResetToFactorySettings;
            }
            else if (sender == btCancel)
            {
                ((object[])Result)[0] = ResultDialogBox.Cancel;
            }

            //Fermeture
            CloseDialogBox();
            
        }
        public override void BuildLayout(string context)
        {
            ((object[])Result)[0] = ResultDialogBox.Cancel;
        }
    }
}
