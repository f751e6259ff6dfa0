/*
 * A Windows Forms user control that adds seek and speed controls to a Windows Media Player ActiveX
 * control. FillPanel creates the player, docks it in the caller's panel and moves the toolbar and
 * speed box onto it, so it must run before Open or any of the handlers, which all use mPlayer.
 * Speed changes from the buttons or the combo box go both to the player and to playing_rate, which
 * is applied again each time playback enters the playing state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using MediaPlayer;
using AxMediaPlayer;

namespace PowerSpeech
{
	/// <summary>
	/// Summary description for MPCtrl.
	/// </summary>
	public class MPCtrl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolBar tbMPC;
		private System.Windows.Forms.ImageList ilMPC;
		private System.Windows.Forms.ToolBarButton tbbFRewind;
		private System.Windows.Forms.ToolBarButton tbbRewind;
		private System.Windows.Forms.ToolBarButton tbbForward;
		private System.Windows.Forms.ToolBarButton tbbFForward;
		private System.Windows.Forms.ToolBarButton separator1;
		private System.Windows.Forms.ToolBarButton tbbSlowPlay;
		private System.Windows.Forms.ToolBarButton tbbFastPlay;
		private System.Windows.Forms.ComboBox cbSpeed;
		/// <summary>
		/// Stays null until FillPanel runs.
		/// </summary>
		private AxMediaPlayer.AxMediaPlayer mPlayer = null;
		private ToolTip tool_tip = new ToolTip();
		/// <summary>
		/// Speed to apply again when playback starts; the speed buttons and the combo box keep it
		/// equal to the player's Rate.
		/// </summary>
		private double playing_rate = 1.0; // current playing rate
		private System.Windows.Forms.Panel plMPC;
	
		private System.Windows.Forms.ContextMenu cmSpeed;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public MPCtrl()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				// Here this holds the image list, which is created with this container.
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MPCtrl));
			this.cbSpeed = new System.Windows.Forms.ComboBox();
			this.tbMPC = new System.Windows.Forms.ToolBar();
			this.tbbFRewind = new System.Windows.Forms.ToolBarButton();
			this.tbbRewind = new System.Windows.Forms.ToolBarButton();
			this.tbbForward = new System.Windows.Forms.ToolBarButton();
			this.tbbFForward = new System.Windows.Forms.ToolBarButton();
			this.separator1 = new System.Windows.Forms.ToolBarButton();
			this.tbbSlowPlay = new System.Windows.Forms.ToolBarButton();
			this.tbbFastPlay = new System.Windows.Forms.ToolBarButton();
			this.ilMPC = new System.Windows.Forms.ImageList(this.components);
			this.plMPC = new System.Windows.Forms.Panel();
			this.cmSpeed = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.plMPC.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbSpeed
			// 
			this.cbSpeed.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbSpeed.Items.AddRange(new object[] {
														 "2.0",
														 "1.50",
														 "1.40",
														 "1.30",
														 "1.20",
														 "1.10",
														 "1.0",
														 "0.95",
														 "0.9",
														 "0.85",
														 "0.8",
														 "0.75",
														 "0.7",
														 "0.65",
														 "0.6",
														 "0.55",
														 "0.5"});
			this.cbSpeed.Location = new System.Drawing.Point(192, 64);
			this.cbSpeed.Name = "cbSpeed";
			this.cbSpeed.Size = new System.Drawing.Size(66, 24);
			this.cbSpeed.TabIndex = 1;
			this.cbSpeed.Text = "1.0";
			this.cbSpeed.SelectedIndexChanged += new System.EventHandler(this.cbSpeed_SelectedIndexChanged);
			// 
			// tbMPC
			// 
			this.tbMPC.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					 this.tbbFRewind,
																					 this.tbbRewind,
																					 this.tbbForward,
																					 this.tbbFForward,
																					 this.separator1,
																					 this.tbbSlowPlay,
																					 this.tbbFastPlay});
			this.tbMPC.Dock = System.Windows.Forms.DockStyle.None;
			this.tbMPC.DropDownArrows = true;
			this.tbMPC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbMPC.ImageList = this.ilMPC;
			this.tbMPC.Location = new System.Drawing.Point(24, 8);
			this.tbMPC.Name = "tbMPC";
			this.tbMPC.ShowToolTips = true;
			this.tbMPC.Size = new System.Drawing.Size(232, 28);
			this.tbMPC.TabIndex = 0;
			this.tbMPC.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbMPC_ButtonClick);
			// 
			// tbbFRewind
			// 
			this.tbbFRewind.ImageIndex = 0;
			this.tbbFRewind.Tag = "tbbFRewind";
			this.tbbFRewind.ToolTipText = "Fast Rewind by 60 seconds";
			// 
			// tbbRewind
			// 
			this.tbbRewind.ImageIndex = 1;
			this.tbbRewind.Tag = "tbbRewind";
			this.tbbRewind.ToolTipText = "Rewind 5 seconds";
			// 
			// tbbForward
			// 
			this.tbbForward.ImageIndex = 2;
			this.tbbForward.Tag = "tbbForward";
			this.tbbForward.ToolTipText = "Forward 5 seconds";
			// 
			// tbbFForward
			// 
			this.tbbFForward.ImageIndex = 3;
			this.tbbFForward.Tag = "tbbFForward";
			this.tbbFForward.ToolTipText = "Fast forward by 60 seconds";
			// 
			// separator1
			// 
			this.separator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.separator1.Tag = "separator1";
			// 
			// tbbSlowPlay
			// 
			this.tbbSlowPlay.ImageIndex = 4;
			this.tbbSlowPlay.Tag = "tbbSlowPlay";
			this.tbbSlowPlay.ToolTipText = "Decrease Playing Speed";
			// 
			// tbbFastPlay
			// 
			this.tbbFastPlay.ImageIndex = 5;
			this.tbbFastPlay.Tag = "tbbFastPlay";
			this.tbbFastPlay.ToolTipText = "Increase Playing Speed";
			// 
			// ilMPC
			// 
			this.ilMPC.ImageSize = new System.Drawing.Size(16, 16);
			this.ilMPC.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilMPC.ImageStream")));
			this.ilMPC.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// plMPC
			// 
			this.plMPC.Controls.Add(this.tbMPC);
			this.plMPC.Controls.Add(this.cbSpeed);
			this.plMPC.Location = new System.Drawing.Point(72, 16);
			this.plMPC.Name = "plMPC";
			this.plMPC.Size = new System.Drawing.Size(432, 112);
			this.plMPC.TabIndex = 1;
			// 
			// cmSpeed
			// 
			this.cmSpeed.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.menuItem1,
																					this.menuItem2,
																					this.menuItem3,
																					this.menuItem4,
																					this.menuItem5,
																					this.menuItem6,
																					this.menuItem7,
																					this.menuItem8,
																					this.menuItem9,
																					this.menuItem10});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "2.0";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "1.8";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "1.5";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 3;
			this.menuItem4.Text = "1.0";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 4;
			this.menuItem5.Text = "0.95";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 5;
			this.menuItem6.Text = "0.9";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 6;
			this.menuItem7.Text = "0.85";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 7;
			this.menuItem8.Text = "0.8";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 8;
			this.menuItem9.Text = "0.75";
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 9;
			this.menuItem10.Text = "0.5";
			// 
			// MPCtrl
			// 
			this.Controls.Add(this.plMPC);
			this.Name = "MPCtrl";
			this.Size = new System.Drawing.Size(544, 224);
			this.Load += new System.EventHandler(this.MPCtrl_Load);
			this.plMPC.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public void Open (string filename) {
		mPlayer.Open(filename);
		}

		public void FillPanel(System.Windows.Forms.Panel plTarget) {
			// These positions are relative to the player, because both controls are moved into the
			// player's Controls below.
			tbMPC.Location = new System.Drawing.Point (180, 17);
			cbSpeed.Location = new System.Drawing.Point (338, 18);
			mPlayer = new AxMediaPlayer.AxMediaPlayer ();
			((System.ComponentModel.ISupportInitialize)(mPlayer)).BeginInit ();
			mPlayer.TabIndex = 20;
			mPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
			plTarget.Controls.AddRange(new System.Windows.Forms.Control[] { mPlayer });
			mPlayer.EndOfStream += new AxMediaPlayer._MediaPlayerEvents_EndOfStreamEventHandler(this.mPlayer_EndOfStream);
			mPlayer.PlayStateChange += new AxMediaPlayer._MediaPlayerEvents_PlayStateChangeEventHandler(this.mPlayer_PlayStateChange);
			mPlayer.ShowControls = true;
			mPlayer.DisplayBackColor = System.Convert.ToUInt32 ("990099",16);
			mPlayer.ShowStatusBar = true;
			// Adding the controls here takes them out of plMPC, so they are drawn over the player.
			mPlayer.Controls.Add (cbSpeed);
			mPlayer.Controls.Add (tbMPC);
			((System.ComponentModel.ISupportInitialize)(mPlayer)).EndInit ();
			// The toolbar spans x 180 to 412 and the box starts at x 338, so this keeps the box on
			// top where the two overlap.
			cbSpeed.BringToFront ();
		}

		private void mPlayer_EndOfStream(object sender, AxMediaPlayer._MediaPlayerEvents_EndOfStreamEvent e)
		{
			// Sets the position back to the start once the stream ends.
			mPlayer.CurrentPosition = 0;
		}

		private void tbMPC_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == tbbFRewind) {
				// Clamps at zero: at 40 s, Fast Rewind goes to 0 instead of -20.
				if (mPlayer.CurrentPosition > 60) 
						mPlayer.CurrentPosition -= 60;
				else
					mPlayer.CurrentPosition = 0;
			} else if (e.Button == tbbRewind) {
				if (mPlayer.CurrentPosition > 5) 
						mPlayer.CurrentPosition -= 5;
				else
					mPlayer.CurrentPosition = 0;
			} else if (e.Button == tbbForward) {
				mPlayer.CurrentPosition += 5;
			} else if (e.Button == tbbFForward) {
				mPlayer.CurrentPosition += 60;
			} else if (e.Button == tbbFastPlay) {
				// Steps by 0.02 only while below 5.0, so the rate can end slightly above 5, e.g.
				// 4.99 becomes 5.01; "F" shows two decimals, e.g. 1.02.
				if (mPlayer.Rate < 5.0) mPlayer.Rate += 0.02;
				cbSpeed.Text = mPlayer.Rate.ToString ("F");
				playing_rate = mPlayer.Rate; 
			} else if (e.Button == tbbSlowPlay) {
				// Floor of 0.1: at 0.12 one step gives 0.10, and any rate below 0.12 is set to
				// 0.1.
				if (mPlayer.Rate >= 0.12) mPlayer.Rate -= 0.02; else mPlayer.Rate = 0.1;
				cbSpeed.Text = mPlayer.Rate.ToString ("F");
				playing_rate = mPlayer.Rate; 
			}
		}

		private void MPCtrl_Load(object sender, System.EventArgs e)
		{
		
		}

		private void mPlayer_PlayStateChange(object sender, AxMediaPlayer._MediaPlayerEvents_PlayStateChangeEvent e)
		{
			// Reapplies the stored speed whenever playback starts, so a speed chosen while stopped
			// takes effect on play.
			if (mPlayer.PlayState == MPPlayStateConstants.mpPlaying) {
				mPlayer.Rate = playing_rate;
			}
		}

		private void cbSpeed_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The invariant culture makes "0.95" parse with a dot as the decimal separator in any
			// locale.
			playing_rate = mPlayer.Rate = double.Parse (cbSpeed.Text, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
