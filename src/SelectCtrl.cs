/*
 * Gives a RichTextBox and a text-to-speech control a toolbar for zooming the text and for
 * selecting, and optionally reading aloud, the sentence or paragraph at the caret. FillPanel must
 * run first: it moves the toolbar and zoom box into a host panel, stores the two controls that
 * every other method uses, and starts a one-second timer. Sentence and paragraph offsets are
 * rebuilt from the box's lines whenever its Modified flag is set, then searched by caret position.
 * The chosen zoom is kept in zoom_factor, which the timer reapplies to the box and which
 * SetUserLastUse and GetUserLastUse exchange with a configuration table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Timers ;

namespace PowerSpeech
{
	/// <summary>
	/// Summary description for SelectCtrl.
	/// </summary>
	public class SelectCtrl : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Fires every second once FillPanel starts it; its handler reapplies zoom_factor to
        /// rtbMain.
        /// </summary>
        System.Timers.Timer timer1 = new System.Timers.Timer();
        string newline = Environment.NewLine ;
        
        /// <summary>
        /// Both references stay null until FillPanel sets them, so the zoom, select and read
        /// methods need FillPanel to have run.
        /// </summary>
        RichTextBox rtbMain = null ;
        TTSctrl tts_ctrl = null ;

        /// <summary>
        /// Last zoom level chosen through this control; the starting 2 matches the combo box's
        /// initial "2.0".
        /// </summary>
        float zoom_factor = 2 ;


        #region Sentence & Paragraph Processing 

        /// <summary>
        /// One sentence or paragraph, given as a start offset and a length in rtbMain's text, ready
        /// to pass to Select.
        /// </summary>
        class SelectInfo
        {
            public int  ix_start ;
            public int len ;
        }
        /// <summary>
        /// Both lists hold SelectInfo entries in text order, because FindAllSentencePara scans
        /// lines from top to bottom.
        /// </summary>
        ArrayList alParaInfo = new ArrayList(128) ;
        ArrayList alSentInfo = new ArrayList(512) ;
       
        #endregion

		#region Constructor, Destructor, Controls & Components
        public SelectCtrl()
		{
			InitializeComponent();

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The timer is not held in components, so it is disposed here on its own.
				timer1.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

        /// <summary>
        /// Can move the controls only once: afterwards plSelect is empty, so a second call moves
        /// nothing but still adds another Elapsed handler to the timer.
        /// </summary>
        public void FillPanel(Panel plTarget , RichTextBox rtb_in , TTSctrl tts_ctrl_in )
        {
            // The count is read once because it shrinks as each control is removed.
            int ii = plSelect.Controls.Count;
            while (ii > 0)
            {
                // Always takes index 0, since removing a control shifts the rest down.
                Control ctrl = plSelect.Controls[0];
                plSelect.Controls.Remove(ctrl);
                plTarget.Controls.Add(ctrl);
                ii--;
            }

            this.rtbMain = rtb_in ;
            this.tts_ctrl = tts_ctrl_in ;

            timer1.Enabled = true ;
            // Makes the timer raise Elapsed on this control's thread, so the handler can touch
            // rtbMain safely.
            timer1.SynchronizingObject = this ;
			timer1.Interval = 1000;
			timer1.Elapsed += new System.Timers.ElapsedEventHandler( timer1_Elapsed );
            timer1.Start();
        
        }

        Panel plSelect;

		#region Windows Code
		private System.Windows.Forms.ToolBar tbSelect;
		private System.Windows.Forms.ImageList ilSelect;
		private System.Windows.Forms.ToolBarButton tbbZoomIn;
		private System.Windows.Forms.ToolBarButton tbbZoomOut;
		private System.Windows.Forms.ToolBarButton tbbSeparator1;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton tbbSeparator2;
		private System.Windows.Forms.ToolBarButton tbbF1;
		private System.Windows.Forms.ToolBarButton tbbF2;
		private System.Windows.Forms.ToolBarButton tbbF4;
		private System.Windows.Forms.ToolBarButton tbbF5;
		private System.Windows.Forms.ToolBarButton tbbF6;
		private System.Windows.Forms.ToolBarButton tbbF7;
		private System.Windows.Forms.ToolBarButton tbbF8;
		private System.Windows.Forms.ComboBox cbZoomFactor;
		private System.Windows.Forms.ToolBarButton tbbF9;
		private System.Windows.Forms.ToolBarButton tbbF10;
		private System.ComponentModel.IContainer components;

        private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectCtrl));
			this.plSelect = new System.Windows.Forms.Panel();
			this.cbZoomFactor = new System.Windows.Forms.ComboBox();
			this.tbSelect = new System.Windows.Forms.ToolBar();
			this.tbbZoomIn = new System.Windows.Forms.ToolBarButton();
			this.tbbZoomOut = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.tbbF1 = new System.Windows.Forms.ToolBarButton();
			this.tbbF2 = new System.Windows.Forms.ToolBarButton();
			this.tbbF4 = new System.Windows.Forms.ToolBarButton();
			this.tbbF5 = new System.Windows.Forms.ToolBarButton();
			this.tbbF6 = new System.Windows.Forms.ToolBarButton();
			this.tbbF7 = new System.Windows.Forms.ToolBarButton();
			this.tbbF8 = new System.Windows.Forms.ToolBarButton();
			this.ilSelect = new System.Windows.Forms.ImageList(this.components);
			this.tbbF9 = new System.Windows.Forms.ToolBarButton();
			this.tbbF10 = new System.Windows.Forms.ToolBarButton();
			this.plSelect.SuspendLayout();
			this.SuspendLayout();
			// 
			// plSelect
			// 
			this.plSelect.Controls.Add(this.cbZoomFactor);
			this.plSelect.Controls.Add(this.tbSelect);
			this.plSelect.Location = new System.Drawing.Point(16, 16);
			this.plSelect.Name = "plSelect";
			this.plSelect.Size = new System.Drawing.Size(376, 64);
			this.plSelect.TabIndex = 0;
			// 
			// cbZoomFactor
			// 
			this.cbZoomFactor.BackColor = System.Drawing.Color.PeachPuff;
			this.cbZoomFactor.Items.AddRange(new object[] {
                                                                "5.0",
                                                                "4.0",
                                                                "3.0",
                                                                "2.5",
                                                                "2.0",
                                                                "1.5",
                                                                "1.0",
                                                                "0.9",
                                                                "0.7"});
			this.cbZoomFactor.Location = new System.Drawing.Point(51, 5);
			this.cbZoomFactor.Name = "cbZoomFactor";
			this.cbZoomFactor.Size = new System.Drawing.Size(48, 21);
			this.cbZoomFactor.TabIndex = 1;
			this.cbZoomFactor.Text = "2.0";
			this.cbZoomFactor.SelectedIndexChanged += new System.EventHandler(this.cbZoomFactor_SelectedIndexChanged);
			// 
			// tbSelect
			// 
			this.tbSelect.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                         this.tbbZoomIn,
                                                                                         this.tbbZoomOut,
                                                                                         this.tbbSeparator1,
                                                                                         this.toolBarButton1,
                                                                                         this.toolBarButton2,
                                                                                         this.tbbSeparator2,
                                                                                         this.tbbF1,
                                                                                         this.tbbF2,
                                                                                         this.tbbF4,
                                                                                         this.tbbF5,
                                                                                         this.tbbF6,
                                                                                         this.tbbF7,
                                                                                         this.tbbF8,
                                                                                         this.tbbF9,
                                                                                         this.tbbF10});
			this.tbSelect.DropDownArrows = true;
			this.tbSelect.ImageList = this.ilSelect;
			this.tbSelect.Location = new System.Drawing.Point(0, 0);
			this.tbSelect.Name = "tbSelect";
			this.tbSelect.ShowToolTips = true;
			this.tbSelect.Size = new System.Drawing.Size(376, 28);
			this.tbSelect.TabIndex = 0;
			this.tbSelect.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbSelect_ButtonClick);
			// 
			// tbbZoomIn
			// 
			this.tbbZoomIn.ImageIndex = 0;
			// 
			// tbbZoomOut
			// 
			this.tbbZoomOut.ImageIndex = 1;
			// 
			// tbbSeparator1
			// 
			this.tbbSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Enabled = false;
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Enabled = false;
			// 
			// tbbSeparator2
			// 
			this.tbbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbF1
			// 
			this.tbbF1.ImageIndex = 2;
			this.tbbF1.ToolTipText = "Speech";
			// 
			// tbbF2
			// 
			this.tbbF2.ImageIndex = 3;
			this.tbbF2.ToolTipText = "Select a Sentence";
			// 
			// tbbF4
			// 
			this.tbbF4.ImageIndex = 5;
			this.tbbF4.ToolTipText = "Select a Paragraph";
			// 
			// tbbF5
			// 
			this.tbbF5.ImageIndex = 6;
			this.tbbF5.ToolTipText = "Select & Read Previous Sentence";
			// 
			// tbbF6
			// 
			this.tbbF6.ImageIndex = 7;
			this.tbbF6.ToolTipText = "Select & Read Next Sentence";
			// 
			// tbbF7
			// 
			this.tbbF7.ImageIndex = 8;
			this.tbbF7.ToolTipText = "Select & Read Previous Paragraph";
			// 
			// tbbF8
			// 
			this.tbbF8.ImageIndex = 9;
			this.tbbF8.ToolTipText = "Select & Read Next Paragraph";
			// 
			// ilSelect
			// 
			this.ilSelect.ImageSize = new System.Drawing.Size(16, 16);
			this.ilSelect.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilSelect.ImageStream")));
			this.ilSelect.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tbbF9
			// 
			this.tbbF9.ImageIndex = 10;
			this.tbbF9.ToolTipText = "Select && Read Sentence";
			// 
			// tbbF10
			// 
			this.tbbF10.ImageIndex = 11;
			this.tbbF10.ToolTipText = "Select && Read Paragraph";
			// 
			// SelectCtrl
			// 
			this.Controls.Add(this.plSelect);
			this.Name = "SelectCtrl";
			this.Size = new System.Drawing.Size(424, 128);
			this.plSelect.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion 

        #region Select / Zoom BarCode

        public void ZoomIn()
        {
            // Steps by 0.1 and shows the result with two decimals, for example 2.0 becomes "2.10".
            rtbMain.ZoomFactor += 0.1f ;
            zoom_factor = rtbMain.ZoomFactor ;
            cbZoomFactor.Text = rtbMain.ZoomFactor.ToString("N", System.Globalization.CultureInfo.InvariantCulture);
        }

        public void ZoomOut()
        {
            rtbMain.ZoomFactor -= 0.1f ;
            // The lower bound is 0.3; ZoomIn has no upper bound of its own.
            if (rtbMain.ZoomFactor < 0.3f) rtbMain.ZoomFactor = 0.3f; 
            zoom_factor = rtbMain.ZoomFactor ;
            cbZoomFactor.Text = rtbMain.ZoomFactor.ToString("N", System.Globalization.CultureInfo.InvariantCulture);
        }

        #region Sentence selector

        #region Sentence & Paragraph Processing 

        /// <summary>
        /// Splits one line into sentences and adds them with offsets shifted by ix_start. For "Hi.
        /// Bye!" at ix_start 10 it adds (10, 3) for "Hi." and (14, 4) for "Bye!".
        /// </summary>
        void AddSentence(ArrayList arSentInfo_in  , string line , int ix_start)
        {
            int len = line.Length ;
            if (len == 0) return ;
            int sent_start = ix_start ;

            for (int ii = 0; ii < len ; ii++)
            {
                while (ii < len && char.IsWhiteSpace(line[ii])) ii++;
                // Trailing whitespace yields no empty sentence.
                if (ii == len) return ;
                sent_start = ix_start + ii ;
                
                char cur_char , next_char ;
                while (ii < len)
                {
                    cur_char = line[ii] ;
                    // A ? or ! ends the sentence, together with one closing double quote if one
                    // follows.
                    if (cur_char == '?' || cur_char == '!') { ii++ ;  if (ii < len && line[ii] == '\"') ii++; break;}  
                    // A dot ends a sentence only before a space or a double quote, so "3.5" stays
                    // whole. A dot at the end of the line falls through, and the sentence runs to
                    // the end of the line.
                    if (cur_char == '.') 
                    {
                        if (ii + 1 < len) 
                        {
                            next_char = line[ii+1];
                            if (next_char == ' ')   { ii++ ; break; } 
                            if (next_char == '\"')  { ii += 2 ; break;}
                        }
                    }
                    ii++ ;
                }

                SelectInfo sel_info = new SelectInfo();
                sel_info.ix_start = sent_start ;
                // The length runs up to ii, the index where the inner loop stopped.
                sel_info.len = ix_start + ii - sent_start ;
                arSentInfo_in.Add(sel_info) ;
            }       
        }

        /// <summary>
        /// Rebuilds both lists from scratch. Each non-empty line becomes one paragraph and is split
        /// into sentences. Empty lines add nothing but still advance the offset.
        /// </summary>
        void FindAllSentencePara()
        {
            alParaInfo.Clear() ;
            alSentInfo.Clear() ;
            if (rtbMain == null) return ;

            int pos_data = 0 ;
            for(int ii = 0; ii < rtbMain.Lines.Length ; ii++)
            {
                string line = rtbMain.Lines[ii] ;
                if (line.Length > 0)
                {
                    AddSentence(alSentInfo,line , pos_data) ;
                    SelectInfo sel_info = new SelectInfo() ;
                    sel_info.ix_start = pos_data ;
                    sel_info.len = line.Length ;
                    alParaInfo.Add(sel_info) ;
                }

                // Counts one character for each line break between lines.
                pos_data += (line.Length + 1) ;
            }
        }

        /// <summary>
        /// Rescans only when Modified is true and then clears it. Otherwise the lists from the last
        /// scan are used as they stand.
        /// </summary>
        void UpdateSentParaInfo()
        {
            if (rtbMain.Modified) 
            {
                FindAllSentencePara() ;
                rtbMain.Modified = false ;
            }
        }

        /// <summary>
        /// Returns the paragraph containing cur_pos, counting the position just past its end, or
        /// else the first paragraph after it. It returns -1 when none follows. For lines "Hello",
        /// "", "World", caret 6 on the blank line gives index 1.
        /// </summary>
        int FindParagraph(int cur_pos)
        {
            UpdateSentParaInfo() ;
            for( int ii = 0 ; ii < alParaInfo.Count; ii++)
            {
                SelectInfo si = (SelectInfo) alParaInfo[ii] ;
                if (si.ix_start <= cur_pos && cur_pos <= (si.ix_start + si.len))
                    return ii ;
                if ( si.ix_start > cur_pos)
                    return ii ;
            }
            return -1 ;
        }

        void ReadText()
        {
            // Blocks the calling thread, here the UI thread, for one second before reading starts.
            System.Threading.Thread.Sleep(1000) ;
            tts_ctrl.ReadText();
        }

        public void SelectParagraph()
        {
            int ix = FindParagraph(rtbMain.SelectionStart) ;
            if (ix >= 0)
            {
                SelectInfo si = (SelectInfo) alParaInfo[ix] ;
                rtbMain.Select(si.ix_start ,si.len) ;
            }       
       }

        public void SelectReadParagraph()
        {
            SelectParagraph() ;
            ReadText() ;
        }

        /// <summary>
        /// Relies on FindParagraph, so a caret on a blank line steps back from the paragraph after
        /// it. On failure it shows a message and returns false.
        /// </summary>
        public bool SelectPrevParagraph ()
        {
            int ix = FindParagraph(rtbMain.SelectionStart) ;
            if (ix >= 1)
            {
                SelectInfo si = (SelectInfo) alParaInfo[ix - 1] ;
                rtbMain.Select(si.ix_start ,si.len) ;
                return true ;
            }
            else
            {
                MessageBox.Show("No previous paragraph from current position.");
                return false;
            }
        }

        public bool SelectNextParagraph()
        {
            int ix = FindParagraph(rtbMain.SelectionStart) ;
            // Also fails when ix is -1, meaning the caret lies after the last paragraph.
            if (ix >= 0 && ix + 1 < alParaInfo.Count)
            {
                SelectInfo si = (SelectInfo) alParaInfo[ix + 1] ;
                rtbMain.Select(si.ix_start ,si.len) ;
                return true;
            }
            else
            {
                MessageBox.Show("No more next paragraph from current position.");
                return false;
            }
        }

        public void SelectReadNextParagraph()
        {
            if (SelectNextParagraph()) {ReadText();}
        }

        public void SelectReadPrevParagraph()
        {
            if (SelectPrevParagraph()) {ReadText();}
        }

        /// <summary>
        /// Applies the same rule as FindParagraph to the sentence list: containing sentence, else
        /// the next one, else -1.
        /// </summary>
        int FindSentence(int caret_pos)
        {
            UpdateSentParaInfo() ; 
            for( int ii = 0 ; ii < alSentInfo.Count ; ii++)
            {
                SelectInfo si = (SelectInfo) alSentInfo[ii];
                if (si.ix_start <= caret_pos && caret_pos <= (si.ix_start + si.len)) 
                {
                    return ii ;
                }
                if (si.ix_start > caret_pos)
                {
                    return ii ;
                }
            }
            return -1 ;
        }

        public void SelectSentence(int caret_pos)
        {
            int ix = FindSentence(caret_pos);
            if (ix >= 0)
            {
                SelectInfo si = (SelectInfo) alSentInfo[ix];
                rtbMain.Select(si.ix_start ,si.len) ;
            }
        }

        public void SelectReadSentence()
        {
            SelectSentence(rtbMain.SelectionStart) ;
            ReadText();
        }

        /// <summary>
        /// Unlike the paragraph versions, it returns false with no message when no sentence is
        /// earlier.
        /// </summary>
        public bool SelectPrevSentence()
        {
            int caret_pos = rtbMain.SelectionStart ;
            int ix = FindSentence(caret_pos);
            if (ix >= 1)
            {
                SelectInfo si = (SelectInfo) alSentInfo[ix-1];
                rtbMain.Select(si.ix_start ,si.len) ;
                return true ;
            }
            else return false ;
             
        }
        
        public bool SelectNextSentence()
        {
            int caret_pos = rtbMain.SelectionStart ;
            int ix = FindSentence(caret_pos) ;
            if(ix >= 0 && ix+1 < alSentInfo.Count) 
            {
                SelectInfo si = (SelectInfo) alSentInfo[ix+1];
                rtbMain.Select(si.ix_start ,si.len) ;
                return true ;
            }
            else return false ;
           
        }

        public void SelectReadNextSentence()
        {
            if(SelectNextSentence()) {ReadText();}
        }



        public void SelectReadPrevSentence()
        {
            if (SelectPrevSentence()) {ReadText();}
        }


        #endregion 


        #endregion 

        /// <summary>
        /// Buttons without a branch here, such as the two disabled ones and the separators, do
        /// nothing. tbbF1 reads without changing the selection.
        /// </summary>
        private void tbSelect_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button == tbbZoomIn)
            {
                ZoomIn() ;
            }
            else if (e.Button == tbbZoomOut) ZoomOut();
            else if (e.Button == tbbF1)
            {
                tts_ctrl.ReadText();
            }
            else if (e.Button == tbbF2) SelectSentence(rtbMain.SelectionStart);
            else if (e.Button == tbbF4) SelectParagraph();
            else if (e.Button == tbbF5) SelectReadPrevSentence();
            else if (e.Button == tbbF6) SelectReadNextSentence();
            else if (e.Button == tbbF7) SelectReadPrevParagraph();
            else if (e.Button == tbbF8) SelectReadNextParagraph();
            else if (e.Button == tbbF9) SelectReadSentence();
            else if (e.Button == tbbF10) SelectReadParagraph();
        }

        private void cbZoomFactor_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The items are written with a dot, so parsing uses the invariant culture. Text
                // that does not parse is caught and leaves the zoom unchanged.
                rtbMain.ZoomFactor = float.Parse(cbZoomFactor.Text, System.Globalization.CultureInfo.InvariantCulture)  ;
                zoom_factor = rtbMain.ZoomFactor ;
            }
            catch (Exception)
            {
            }
        }

        string zoomfactor = "zoom_factor" ;
        /// <summary>
        /// Needs at least one row in dtConfig. It adds the column if missing and stores "2.0" when
        /// the value is DBNull.
        /// </summary>
        public void SetUserLastUse(DataTable dtConfig)
        {
            if (!dtConfig.Columns.Contains(zoomfactor))
            {
			    dtConfig.Columns.Add(zoomfactor);
			}

            DataRow dr = dtConfig.Rows[0] ;
		    if (dr[zoomfactor] == System.DBNull.Value) dr[zoomfactor] = "2.0" ;
			cbZoomFactor.Text = (string) dr[zoomfactor] ;
            
            // Calls the handler directly so the stored text is applied to rtbMain. If FillPanel
            // has not run, the resulting exception is caught and the zoom stays unchanged.
            cbZoomFactor_SelectedIndexChanged(this,null);
		}

        /// <summary>
        /// Writes to the column that SetUserLastUse adds, so that call should come first on the
        /// same table.
        /// </summary>
        public void GetUserLastUse(DataRow drConfig)
        {
            drConfig[zoomfactor] = cbZoomFactor.Text ;
        }

        /// <summary>
        /// Acts only when the clock's second is even, so the check runs about every two seconds.
        /// </summary>
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
            if (DateTime.Now.Second % 2 == 0)
            {
                // Restores zoom_factor when the box's zoom has drifted more than 0.05 from it. For
                // example, 2.5 against 2.0 is reset, while 2.04 is left as it is.
                if (rtbMain.ZoomFactor + 0.05f < zoom_factor || rtbMain.ZoomFactor - 0.05f > zoom_factor)
                {
                    rtbMain.ZoomFactor = zoom_factor  ;
                }
            }
        }
        #endregion
    }
}
