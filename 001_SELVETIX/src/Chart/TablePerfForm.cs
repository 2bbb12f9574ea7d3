/*
 * Shows one screen's pens as a grid of value cells that a background thread keeps up to date. Show
 * waits for any earlier drawing thread to exit and drops pens flagged as deleted. It then prepares
 * colours, pen and index font, sets FirstDraw and shows the form. The next Paint with FirstDraw
 * set creates the drawing surface, has FirstPaint lay out the grid and cell rectangles, and starts
 * Work, which every 500 ms repaints only cells whose value, limit state or error changed. End
 * stops the thread, frees the drawing objects and hides the form. Show and End both detect that
 * the thread has exited when Testthread becomes null.
 */
namespace Chart {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Threading;



    using Chart;
    using SELVETIX.Variables;
    using Menu;
    using DrawingVALMETRA;
    using OpenNETCF;

    public class TablePerfForm: Form {
        /// <summary>
        /// Grid line kept at each cell's left and top edge; inner cell rectangles start this many
        /// pixels in, so filling them leaves the lines visible.
        /// </summary>
        const int RamkaWidth=1;
        const int RectStep=00;
        const int IndexColWidth=25;
        
        /// <summary>
        /// Fraction of a cell's inner height used as the value font size when cells are wider than
        /// tall; otherwise a quarter of the inner width is used.
        /// </summary>
        const float ValFH=0.5f;

        enum gAlign:byte {
            Vertical=0,
            Horizontal=1,
            AllScreen=2,
        }
        enum gUst:byte {
            None=0,
            High=1,
            Low=2,
        }
        public bool FirstDraw=false;
        bool ThreadRunning=false;

        GraphicsVALMETRA Table;
        ScreenClass Screen;

        /// <summary>
        /// Cell bounds per pen index, grid line included; with 250 slots, FirstPaint lays out at
        /// most pens 0 to 249.
        /// </summary>
        int[] rX1b=new int[250];
        int[] rY1b=new int[250];
        int[] rX2b=new int[250];
        int[] rY2b=new int[250];
        int[] rX1=new int[250];
        int[] rY1=new int[250];
        int[] rX2=new int[250];
        int[] rY2=new int[250];

        Color AlarmColor=Color.OrangeRed;
        Color WarningColor=Color.Yellow;
        Color ErrorColor=Color.DodgerBlue;
        Color[] iColor=new Color[250];

        int LPBorder, RPBorder, TPBorder, BPBorder;
        
        PenVALMETRA UniPen;
        OpenNETCF.Drawing.FontEx ChanValFont;
        OpenNETCF.Drawing.FontEx IndexValFont;

        Color IndexBarColor;
        Color SeRowColor;
        Color PaperColor;
        Color CantColor;
        Color BackRectColor;

        private System.Threading.Thread Testthread;
        public TablePerfForm() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.None;
            this.ControlBox=false;
            this.Font=new System.Drawing.Font("Microsoft Sans Serif", 20f, System.Drawing.FontStyle.Bold);
            this.Location=new System.Drawing.Point(0, 40);
            this.MaximizeBox=false;
            this.MinimizeBox=false;
            this.Text="TablePerfForm";
            this.Paint+=new System.Windows.Forms.PaintEventHandler(Form_Paint);
        }

        /// <summary>
        /// Body of the drawing thread. Only pens whose index is below ColCount*RowCount are drawn,
        /// because FirstPaint wraps later pens back onto the first rows. An exception while
        /// handling a pen is swallowed, and that pen is retried on the next pass.
        /// </summary>
        void Work() {
            double dummy=0.0;
            string Value="";
            bool DoUstHi=false;
            bool DoUstLo=false;
            Color LastColor=BackRectColor;
            Color colTemp;
			Byte CostCol=1;
    		int iLen=Screen.ColCount*Screen.RowCount;

            // Clearing FirstDraw keeps later Paint events from creating another surface and thread
            // while this one runs.
            if(FirstDraw) {
                FirstDraw=false;
            }
        
            
            while(ThreadRunning) {
				Thread.Sleep(500);
				if(!ThreadRunning) {
					Testthread=null;
					return;
				}

                for(int j=0; j<Screen.Pen.Count; j++)
                try {
                    if(j >= iLen)
                        continue;
                    // Flags are rebuilt for each pen: DoUstHi and DoUstLo tell whether an active
                    // limit of type 1 or 2 is raised, and CostCol drops to 0 when any active
                    // limit, of whatever type, has Cost 0.
                    DoUstHi=false;
                    DoUstLo=false;
					CostCol=1;
                    foreach(PenClass.UstClass Ust in ((PenClass)Screen.Pen[j]).Ust) {
                        if(Ust.Event) {
							switch(Ust.Type) {
								case 1:
									DoUstHi=true;
									break;
								case 2:
									DoUstLo=true;
									break;
							}
							if(Ust.Cost==0)
								CostCol=0;
                        }
                    }
                                
                    // A cell is redrawn only for a new value or a limit or cost state that differs
                    // from the last drawn one; the stored states are updated after drawing, so an
                    // unchanged pen costs nothing.
                    if(((PenClass)Screen.Pen[j]).tValue_new || DoUstHi!=((PenClass)Screen.Pen[j]).UstHiSeted ||
                            DoUstLo!=((PenClass)Screen.Pen[j]).UstLoSeted || CostCol!=((PenClass)Screen.Pen[j]).CostValSeted) {
                        // A raised high or low limit gives AlarmColor if some active limit has
                        // Cost 0, and WarningColor otherwise; with no raised limit the row stripe
                        // colour is used. For example, one active type-1 limit with Cost 3 gives
                        // WarningColor.
                        if(DoUstHi || DoUstLo) {
							if(CostCol==0)
								LastColor=AlarmColor;
							else
								LastColor=WarningColor;
                        } else {
                            LastColor=iColor[j];
                        }

                        // Text uses the pen's own colour unless it equals the chosen background,
                        // in which case it uses Teal; this check runs before the error override
                        // below.
                        if(((PenClass)Screen.Pen[j]).wPen.Color==LastColor) {
                            colTemp=Color.Teal;
                        } else {
                            colTemp=((PenClass)Screen.Pen[j]).wPen.Color;
                        }

                        // A non-zero error code overrides any limit colour, and the text below
                        // becomes the error message instead of the value.
                        if(((PenClass)Screen.Pen[j]).cError!=0)
                            LastColor=ErrorColor;

                        Table.FillRectangle(LastColor, new Rectangle(rX1[j], rY1[j], rX2[j]-rX1[j], rY2[j]-rY1[j]));
                        
                        if(((PenClass)Screen.Pen[j]).cError!=0) {
                            Value=((PenClass)Screen.Pen[j]).GetError();
                        } else {
                            // Rounded to zn decimal places, e.g. 12.3456 with zn 2 shows as 12.35.
                            dummy=MathEx.Round(((PenClass)Screen.Pen[j]).cValue, (int)((PenClass)Screen.Pen[j]).zn);
                            Value=dummy.ToString();
                        }

                        Table.DrawString(Value, ChanValFont, colTemp, new Rectangle(rX1[j]+1, rY1[j], rX2[j]-rX1[j]-3, rY2[j]-rY1[j]-1));
                        ((PenClass)Screen.Pen[j]).UstHiSeted=DoUstHi;
                        ((PenClass)Screen.Pen[j]).UstLoSeted=DoUstLo;
                        ((PenClass)Screen.Pen[j]).CostValSeted=CostCol;
                        ((PenClass)Screen.Pen[j]).tValue_new=false;
                    }
                } catch {}
            }
            Testthread=null;
        }

        /// <summary>
        /// Draws the frame, index bars, numbers and grid lines once per Show, then computes each
        /// pen's cell rectangles and marks every pen for redraw so Work fills all cells on its
        /// first pass. Needs Table, UniPen and IndexValFont set, and ColCount and RowCount above
        /// zero.
        /// </summary>
        private void FirstPaint() {
            if(Screen.Pen.Count==0)
                return;

            PenVALMETRA Pen=new PenVALMETRA(Color.Gray, 1);
            Table.DrawRectangle(UniPen, this.ClientRectangle);//+
            Table.DrawRectangle(Pen, 1, 1, this.ClientRectangle.Width-2, this.ClientRectangle.Height-2);//+
            Pen.Dispose(); Pen=null;
            Table.DrawRectangle(UniPen, 2, 2, this.ClientRectangle.Width-2-2, this.ClientRectangle.Height-2-2);//+

            LPBorder=3; RPBorder=this.ClientRectangle.Width-1-3;
            TPBorder=3; BPBorder=this.ClientRectangle.Height-1-3;

            // The content width minus both index columns, and the height minus the top strip, are
            // split with integer division. For example, a 640x400 client gives borders 3..636 and
            // 3..396, so 5 columns get WBloc=(634-50)/5=116 with 4 pixels left over, and 3 rows
            // get HBloc=(394-25)/3=123.
            int WBloc=((RPBorder-LPBorder+1-IndexColWidth*2)/Screen.ColCount);
            int HBloc=((BPBorder-TPBorder+1-IndexColWidth)/Screen.RowCount);


            //Рамка для индексов
            Table.FillRectangle(IndexBarColor, new Rectangle(LPBorder, TPBorder, IndexColWidth, BPBorder-TPBorder));
            Table.FillRectangle(IndexBarColor, new Rectangle(LPBorder+IndexColWidth+WBloc*Screen.ColCount, TPBorder, IndexColWidth, BPBorder-TPBorder));
            for(int i=0; i<Screen.RowCount;i++) {
                if(i==0) {
                    Table.FillRectangle(IndexBarColor ,new Rectangle (LPBorder, TPBorder, RPBorder-LPBorder, IndexColWidth));
                }
                Table.DrawString((i+1).ToString(), IndexValFont, Color.Black, new Rectangle(LPBorder+2,TPBorder+IndexColWidth+HBloc*i+HBloc/2-12, IndexColWidth, IndexColWidth));
                Table.DrawString((i+1).ToString(), IndexValFont, Color.Black, new Rectangle(LPBorder+2+IndexColWidth+WBloc*Screen.ColCount, TPBorder+IndexColWidth+HBloc*i+HBloc/2-12, IndexColWidth, IndexColWidth));
                //Горизонтальные линии
                Table.DrawLine(UniPen, LPBorder, TPBorder+IndexColWidth+HBloc*i, RPBorder, TPBorder+IndexColWidth+HBloc*i);
            }
            for(int i=0;i<Screen.ColCount+1;i++) {
                //Вертикальные линии
                Table.DrawLine(UniPen, LPBorder+IndexColWidth+WBloc*i, TPBorder, LPBorder+IndexColWidth+WBloc*i, BPBorder);
                if(i<Screen.ColCount)
                    Table.DrawString((i+1).ToString(), IndexValFont, Color.Black, new Rectangle(LPBorder+IndexColWidth+WBloc*i+WBloc/2-12, TPBorder, IndexColWidth, IndexColWidth));
            }


            // ii and jj are the column and row of the next cell; pens fill each row left to right,
            // and after the last row jj wraps to 0, so extra pens overlay the first rows and Work
            // skips them.
            int ii=0;
            int jj=0;
            for(int i=0; i<Screen.Pen.Count; i++) {
                if(i>249)
                    return;
                rX1b[i]=LPBorder+IndexColWidth+WBloc*ii;
                rY1b[i]=TPBorder+IndexColWidth+HBloc*jj;
                rX2b[i]=LPBorder+IndexColWidth+WBloc+WBloc*ii;
                rY2b[i]=TPBorder+IndexColWidth+HBloc+HBloc*jj;
                if((jj&1)==1) {
                    iColor[i]=SeRowColor;
                } else {
                    iColor[i]=BackRectColor;
                }
                ii++;
                if(ii>=Screen.ColCount) {
                    ii=0;
                    jj++;
                    if(jj>=Screen.RowCount) {
                        jj=0;
                    }
                }
                rX1[i]=rX1b[i]+RamkaWidth;
                rY1[i]=rY1b[i]+RamkaWidth;
                rX2[i]=rX2b[i];
                rY2[i]=rY2b[i];

                //Подготавливаем большой шрифт
                if(i==0) {
                    // The value font is sized once from the first cell, since all cells share
                    // WBloc and HBloc; with HBloc 123 below WBloc 146, the inner height 122 times
                    // 0.5 gives 61.
                    if(WBloc>HBloc) {
                        ChanValFont=new OpenNETCF.Drawing.FontEx("GenericSansSerif", (float)(rY2[i]-rY1[i])*ValFH, FontStyle.Bold);
                    } else {
                        ChanValFont=new OpenNETCF.Drawing.FontEx("GenericSansSerif", (float)(rX2[i]-rX1[i])*ValFH*0.5f, FontStyle.Bold);
                    }
                }

                ((PenClass)Screen.Pen[i]).UstLoSeted=false;
                ((PenClass)Screen.Pen[i]).UstHiSeted=false;
                ReDrawCell(i);
            }
        }

        void ReDrawCell(int i) {
            ((PenClass)Screen.Pen[i]).tValue_new=true;
            ((PenClass)Screen.Pen[i]).UstLoSeted=false;
            ((PenClass)Screen.Pen[i]).UstHiSeted=false;
        }


        /// <summary>
        /// Waits for up to about 500 polls of 10 ms for an earlier drawing thread to finish; if it
        /// is still running, returns without showing anything.
        /// </summary>
        public void Show(ScreenClass Screen, int X, int Y, int Width, int Height) {
            int TryMax=0;
            
            while(Testthread!=null) {
                if(Testthread!=null)
                    ThreadRunning=false;
                while(Testthread!=null) {
                    Thread.Sleep(10);
                    TryMax++;
                    if(TryMax>500)
                        return;
                }
            }

            this.Screen=Screen;

            // Removal runs under the list's SyncRoot; RemoveAt(i--) keeps the index on the element
            // that moved into the removed slot.
            lock(Screen.Pen.SyncRoot) {
                for(int i=0; i<Screen.Pen.Count; i++) {
                    if(((NamesClass)Screen.Pen[i]).Deleted) {
                        Screen.Pen.RemoveAt(i--);
                    }
                }
            }
            //---------------
            PaperColor=Color.Silver;
            BackRectColor=Color.White;
            CantColor=Color.Black;

            IndexBarColor=Color.MediumOrchid;
            SeRowColor=Color.Gainsboro;

            ReleaseDrawing();
            IndexValFont=new OpenNETCF.Drawing.FontEx("GenericSansSerif", 12.5f, FontStyle.Bold);
            //---------------
            this.BackColor=PaperColor;

            this.Location=new System.Drawing.Point(X, Y);
            this.ClientSize=new System.Drawing.Size(Width, Height);


            
            UniPen=new PenVALMETRA(CantColor);
            FirstDraw=true;

            this.BringToFront();
            base.Show();
        }

        /// <summary>
        /// Waits up to about 200 polls of 50 ms for the thread to exit; on timeout returns false
        /// and leaves the form visible with its resources, otherwise frees them, hides the form and
        /// returns true.
        /// </summary>
        public bool End() {
            int TryMax=0;
            // A form shown but not yet painted is hidden too, and its first Paint then starts
            // nothing.
            FirstDraw=false;

            while(Testthread!=null) {
                if(Testthread!=null)
                    ThreadRunning=false;
                while(Testthread!=null) {
                    Thread.Sleep(50);
                    TryMax++;
                    if(TryMax>200)
                        return false;
                }
            }

            ReleaseDrawing();
            this.Visible=false;
            return true;
        }

        // The pens, fonts and drawing surface of the last Show; the drawing thread must have stopped.
        void ReleaseDrawing() {
            if(UniPen!=null) {
                UniPen.Dispose();
                UniPen=null;
            }
            if(ChanValFont!=null) {
                ChanValFont.Dispose();
                ChanValFont=null;
            }

            if(IndexValFont!=null) {
                IndexValFont.Dispose();
                IndexValFont=null;
            }
            

            if(Table!=null) {
                Table.Dispose();
                Table=null;
            }
        }

        private void Form_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
            if(FirstDraw) {
                Table=GraphicsVALMETRA.FromControl(this);
                FirstPaint();
                Testthread=new Thread(new ThreadStart(this.Work));
                // Set before Start so that Work's first loop test already sees true.
                ThreadRunning=true;
                Testthread.Start();
            }

        }


    }
}
