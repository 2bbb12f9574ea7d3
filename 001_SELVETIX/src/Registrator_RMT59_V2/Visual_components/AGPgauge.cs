/*
 * Draws a dial gauge control. Paint fits a circular face into the client area from StartAngle and
 * EndAngle, then draws the tick marks, value labels, warning and alarm bands and the needle.
 * Angles are in degrees with 0 pointing straight down and growing clockwise, so the defaults 30
 * and 330 leave a gap at the bottom. Paint computes the centre, radii and ArrowWidth that
 * RedrowArrow and every AWzone read. Setting Value redraws only the needle, and only after the
 * first paint has created Table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using OpenNETCF.Drawing;
using System.Windows.Forms;
using OpenNETCF.IO;
using SELVETIX;
using SELVETIX.Variables;
using DrawingVALMETRA;

namespace Registrator_RMT59_V2.Visual_components
{
    public partial class AGPgauge: BasePMTcomponent
    {
     public Color  BorderColor = Color.Brown;
     public int  BorderWidth = 2;
     public FontStyle Font_Style = FontStyle.Bold;
     public int FontSize =10;
     public Color FontColor = Color.Black;
     public Color GaugeColor = Color.White;
	 public Color TicksColor = Color.Black;	 
     public Color ArrowSunColor = Color.FromArgb(252,182,35);
     public Color ArrowShadowColor = Color.FromArgb(214,146,3);
     public Color ArrowEndColor = Color.FromArgb(233,158,3);
     /// <summary>
     /// StartAngle is where MinDiap sits and EndAngle is where MaxDiap sits. 0 points down, 90
     /// left, 180 up and 270 right.
     /// </summary>
     public int StartAngle = 30;
     public int EndAngle=330;
     /// <summary>
     /// Face radius in pixels, recomputed on every paint from the client size.
     /// </summary>
     private int cR = 10;
     public double MaxDiap = 100;
     public int MajorTickCount = 10;
	 public int MinorTickCount = 10;
     public int TickOffset = 5;
     public int LengthMajorTick = 15;
     public int LengthMinorTick = 8;
     private int pDigitalPos = 1;
     /// <summary>
     /// Pixel width of the band in which zones stay visible. TicksDwnR minus (ArrowRad+1) equals
     /// this value.
     /// </summary>
     public int WidthWarningZone = 5;
	 public int ArrowWidth=15;

	 /// <summary>
	 /// Each list holds AWzone entries, capped at MaxZoneCount each. Paint draws alarm zones after
	 /// warning zones, so alarms cover any overlap.
	 /// </summary>
	 public ArrayList WarningZones = new ArrayList();
     public ArrayList AlarmZones = new ArrayList();
     private int MaxZoneCount = 10;
     public Color AlarmZoneColor = Color.OrangeRed;
     public Color WarningZoneColor = Color.Yellow;

 public AGPgauge()
    {
        Type = ComponentType.GaugeField;
        InitializeComponent();
    }
 /// <summary>
 /// Values are in scale units, and AWzone clamps them to MinDiap..MaxDiap. Once the list is full,
 /// further calls are dropped without notice. Nothing repaints here, so the band shows on the next
 /// paint.
 /// </summary>
 public void AddWarningZone(double StartVal, double EndVal)
        {
            if ( WarningZones.Count<MaxZoneCount)
                WarningZones.Add(new AWzone(this,StartVal,EndVal));
        }
 public void AddAlarmZone(double StartVal, double EndVal)
        {
            if (AlarmZones.Count < MaxZoneCount)
                AlarmZones.Add(new AWzone(this,StartVal, EndVal));
        }
 /// <summary>
 /// The bands remain on screen until the control repaints.
 /// </summary>
 public void ClearZones()
        {
            WarningZones.Clear();
            AlarmZones.Clear();
        }

   public  int DigitalPos
        {
            get { return pDigitalPos; }
            set { pDigitalPos = 1; }
        }
  /// <summary>
  /// Created on the first paint and reused afterwards. While it is null, the setter of Value does
  /// not draw the needle.
  /// </summary>
  private GraphicsVALMETRA Table=null;
  private FontEx ChanValFont;
 
  private Rectangle DrawRect;

  private double pValue;
  public void SetValue(double cVal)
  {
      Value = cVal;
  }
  public double Value
  {
      // Redraws only on a real change, once Table exists and while not Selected. RedrowArrow(true)
      // also skips drawing when the new tip rounds to the same pixel.
      set { if (value != pValue) { pValue = value; if (Table != null && !this.Selected) RedrowArrow(true); } }
      get { return pValue; }
  }

	
	/// <summary>
	/// Blink phase while Selected: every other RedrowArrow call hides the needle.
	/// </summary>
	private bool Tick=false;
	
	/// <summary>
	/// Face centre in client pixels, set by Paint and read by RedrowArrow and AWzone.ReCalcZone.
	/// </summary>
	private int cX;
    private int cY;

  
	public double MinDiap=0;
	/// <summary>
	/// Radii from the centre. Major ticks run from TicksDwnR out to MjTickUpR and minor ticks out
	/// to MnTickUpR. TicksDwnR is also the outer edge of the zone wedges.
	/// </summary>
	public int MjTickUpR;
    public int MnTickUpR;
    public int TicksDwnR;

	/// <summary>
	/// Needle length. Paint fills everything within ArrowRad+1 with GaugeColor, so the needle
	/// sweeps a plain disc.
	/// </summary>
	public int ArrowRad;
	
	/// <summary>
	/// Tip of the needle last drawn. A zero in either coordinate makes RedrowArrow skip the erase
	/// step.
	/// </summary>
	private int arX=0;
	private int arY=0;
 
	/// <summary>
	/// Base corners of the last needle, kept so it can be painted over on the next call.
	/// </summary>
	private int arX1;
	private int arY1;
	private int arX2;
	private int arY2;
	
    /// <summary>
    /// Erases the previous needle, then draws a new one for pValue. With refresh true, it returns
    /// early when the tip would not move.
    /// </summary>
    public void RedrowArrow(bool refresh )
    {

        System.Drawing.Graphics g = this.CreateGraphics();
        try
        {

        // Equal ends would make the divisor in the angle formula zero.
        if (MinDiap==MaxDiap) return;
        if( EndAngle==StartAngle) return;
    	// Maps the value linearly onto the arc. With 0..100 over 30..330, each degree is 1/3 unit,
    	// so 50 gives 30 + 150 = 180, pointing straight up.
    	int aAngle=StartAngle + (int)Math.Round((pValue - MinDiap) /
                                  ((MaxDiap - MinDiap) / (EndAngle - StartAngle)));
		
		
        // Out-of-range values pin the needle to the nearer end of the arc.
        if( aAngle<StartAngle) aAngle=StartAngle;
        if( aAngle>EndAngle) aAngle=EndAngle;

        // Degrees-to-radians factor. The +90 used below turns the gauge's 0 (down) into the screen
        // angle, since screen y grows downward.
        double x=0.017453292519943295;
    
        if( refresh&& Selected==false)
        {
            int a_x =(int)Math.Round((cX + ArrowRad * Math.Cos((aAngle + 90) * x)));
            int a_y =(int)Math.Round((cY + ArrowRad * Math.Sin((aAngle + 90) * x)));		
            if( a_x==arX && a_y==arY) return;
        
        }
        // Paints the old needle's outer triangle (tip and both base corners) in GaugeColor. The
        // hub disc drawn next covers what lies inside it.
        if( arX!=0&&arY!=0) 
        {
            System.Drawing.Brush b = new SolidBrush(GaugeColor);
            List<Point> Arrow = new List<Point>();
            Arrow.Add(new Point(arX2,arY2));
            Arrow.Add(new Point(arX,arY));
            Arrow.Add(new Point(arX1,arY1));		
            g.FillPolygon(b,Arrow.ToArray());
            b.Dispose();
        }
        // Alternate calls while Selected either stop here with the needle hidden behind a
        // face-coloured hub, or go on to draw it.
        if (Selected)
        {
            Tick = !Tick;
            if (Tick)
            {
                Table.FillEllipse(GaugeColor, new Rectangle(cX - ArrowWidth, cY - ArrowWidth, ArrowWidth << 1, ArrowWidth << 1));
                return;
            }
        }
        arX = (int)Math.Round(cX + ArrowRad * Math.Cos((aAngle + 90) * x));
        arY = (int)Math.Round(cY + ArrowRad * Math.Sin((aAngle + 90) * x));		
        
        // The base corners sit ArrowWidth from the centre at 150 degrees either side of the tip
        // direction. This forms a kite from the tip at ArrowRad to a short tail.
        arX1 = (int)Math.Round(cX+ArrowWidth  * Math.Cos((aAngle + 90+150) * x)); 
		arY1 = (int)Math.Round(cY+ArrowWidth  * Math.Sin((aAngle + 90+150) * x));
		arX2 = (int)Math.Round(cX+ArrowWidth  * Math.Cos((aAngle + 90-150) * x)); 
		arY2 = (int)Math.Round(cY+ArrowWidth  * Math.Sin((aAngle + 90-150) * x));

        // Grey hub disc of radius ArrowWidth behind the needle.
        Table.FillEllipse(Color.Gray, new Rectangle(cX - ArrowWidth, cY - ArrowWidth, ArrowWidth << 1, ArrowWidth << 1));

        List<Point> p = new List<Point>();

        p.Add( new Point(cX,cY) );
        p.Add( new Point(arX,arY) );
        p.Add( new Point(arX1,arY1) );
        
        System.Drawing.Brush b1;
		
        // The two long halves take the light and dark colours. These swap once the needle passes
        // 180 degrees into the right half.
        if( aAngle<=180) b1 = new SolidBrush(ArrowSunColor);
        else b1 = new SolidBrush(ArrowShadowColor);

        g.FillPolygon(b1,p.ToArray());
        b1.Dispose();
        
        p = new List<Point>();
        p.Add( new Point(cX,cY) );
        p.Add( new Point(arX,arY) );
        p.Add( new Point(arX2,arY2) );
	    if(aAngle<=180) b1 = new SolidBrush(ArrowShadowColor);
        else b1 = new SolidBrush(ArrowSunColor);
        g.FillPolygon(b1,p.ToArray());
        b1.Dispose();
		p = new List<Point>();
        p.Add( new Point(cX,cY) );
        p.Add( new Point(arX1,arY1) );
        p.Add( new Point(arX2,arY2) );
        // The tail triangle between the two base corners uses ArrowEndColor.
        b1 = new SolidBrush(ArrowEndColor);
        g.FillPolygon(b1,p.ToArray());
        b1.Dispose();
        }
        finally
        {
            g.Dispose();
        }
    }

  
  
    /// <summary>
    /// Full redraw in this order: border, face, ticks and labels, zone wedges, inner face, then
    /// needle. Each later fill paints over parts of the earlier ones.
    /// </summary>
    private void AGPgauge_Paint(object sender, PaintEventArgs e)
    {

        if (Table == null) Table = GraphicsVALMETRA.FromControl(this);

        PenVALMETRA pen = new PenVALMETRA(BorderColor, 1);

        int i;
        // Draws BorderWidth one-pixel rectangles, each inset one more pixel, which together form a
        // border that many pixels wide.
        for (i = 0; i < BorderWidth; i++)
        {
            Table.DrawRectangle(pen, i, i, this.ClientRectangle.Width - (i << 1), this.ClientRectangle.Height - (i << 1));
        }

        pen.Dispose(); pen = null;

        ChanValFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", FontSize, Font_Style);
        


        // The face area starts 5 pixels inside the border.
        i = BorderWidth + 5;
        DrawRect = new Rectangle(i, i,
            this.ClientRectangle.Width - (i << 1),
            this.ClientRectangle.Height - (i << 1));

        List<Point> Polygon = new List<Point>();

        int prevX = 0; int prevY = 0; int newX = 0; int newY = 0;
        double x = 0.017453292519943295;

        int a1 = 0; int a2 = 0;
       
        // Places the centre so the arc fits DrawRect. An arc within 0..180 lies left of the
        // centre, so the centre goes on the right edge. An arc within 180..360 lies to the right,
        // so the centre goes on the left edge. The top or bottom edge is chosen the same way by
        // quadrant.
        if (EndAngle <= 180)
        {
            cX = DrawRect.Width;

            if (StartAngle >= 90)
            {
                cY = DrawRect.Height;
                // Single-quadrant arc: the width and the height each give a radius limit, and the
                // smaller one wins.
                a1 = (int)(DrawRect.Height / Math.Sin((EndAngle - 90) * x));
                a2 = (int)(DrawRect.Width / Math.Cos((StartAngle - 90) * x));
                cR = (a2 < a1) ? a2 : a1;
            }
            else
                if (EndAngle <= 90)
                {
                    cY = 0;
                    a1 = (int)(DrawRect.Width / Math.Sin(EndAngle * x));
                    a2 = (int)(DrawRect.Height / Math.Cos(StartAngle * x));
                    cR = (a2 < a1) ? a2 : a1;

                }
                else
                {
                    // The arc covers the whole left side, so its parts above and below the centre
                    // together must fit the height.
                    cR = (int)(DrawRect.Height / (Math.Sin((EndAngle - 90) * x) + Math.Sin((90 - StartAngle) * x)));
                    cY = (int)(DrawRect.Height - cR * Math.Sin((90 - StartAngle) * x));
                }
        }
        else
            if (StartAngle >= 180)
            {
                cX = 0;

                if (EndAngle <= 270)
                {
                    cY = DrawRect.Height;
                    a1 = (int)(DrawRect.Height / Math.Sin((270 - StartAngle) * x));
                    a2 = (int)(DrawRect.Width / Math.Cos((270 - EndAngle) * x));
                    cR = (a2 < a1) ? a2 : a1;

                }
                else if (StartAngle >= 270)
                {
                    cY = 0;
                    a1 = (int)(DrawRect.Width / Math.Sin((360 - StartAngle) * x));
                    a2 = (int)(DrawRect.Height / Math.Cos((360 - EndAngle) * x));
                    cR = (a2 < a1) ? a2 : a1;
                }
                else
                {
                    cR = (int)(DrawRect.Height / (Math.Sin((270 - StartAngle) * x) + Math.Sin((EndAngle - 270) * x)));
                    cY = (int)(DrawRect.Height - cR * Math.Sin((EndAngle - 270) * x));
                }
            }
            else
                if (EndAngle < 270 && StartAngle > 90)
                {
                    // Arc over the top only: the centre sits halfway across on the bottom edge.
                    cX = DrawRect.Width >> 1;
                    cR = (DrawRect.Height > DrawRect.Width) ? DrawRect.Height : cX;
                    cY = DrawRect.Height;

                }
                else
                {
                    // key is how far the arc's ends are from straight down. For a 200x200 area
                    // with key 30: a1 = 200/1.866 = 107, cY = 200 - 107*0.866 = 107, a2 = 200/1.5
                    // = 133, so cR = 107.
                    int key = (StartAngle < 360 - EndAngle) ? StartAngle : 360 - EndAngle;
                    cX = DrawRect.Width >> 1;
                    double kk = Math.Cos(key * x);
                    a1 = (kk == -1) ? DrawRect.Height : (int)(DrawRect.Height / (1 + kk));
                    if (a1 > DrawRect.Height) a1 = DrawRect.Height;
                    cY = (int)(DrawRect.Height - a1 * kk);

                    double kk1 = Math.Sin(key * x);
                    a2 = (kk1 == -1) ? DrawRect.Width : (int)(DrawRect.Width / (1 + kk1));
                    if (a2 > DrawRect.Width) a2 = DrawRect.Width;
                    cR = (a2 < a1) ? a2 : a1;

                }


        // Moves the centre from DrawRect to client coordinates.
        cX += i;
        cY += i;

        // Arcs under 180 degrees include the centre, so the fill is a pie slice. Wider arcs are
        // closed by their chord.
        if ((EndAngle - StartAngle) < 180)
            Polygon.Add(new Point(cX, cY));

        // Adds one vertex per degree from start to end inclusive and drops repeats of the previous
        // pixel. RAngle 180 is always kept.
        for (int RAngle = StartAngle + 90; RAngle < EndAngle + 91; RAngle++)
        {
            newX = (int)Math.Round((cX + cR * Math.Cos(RAngle * x)));
            newY = (int)Math.Round((cY + cR * Math.Sin(RAngle * x)));

            if ((newX != prevX || newY != prevY) || (RAngle == 180))
            {
                Polygon.Add(new Point(newX, newY));

                prevX = newX;
                prevY = newY;

            }
        }
		

        Brush gaugeBrush = new SolidBrush(GaugeColor);

        e.Graphics.FillPolygon(gaugeBrush, Polygon.ToArray());

        gaugeBrush.Dispose();

        // Per major division, 0..100 in 10 steps over 300 degrees gives h = 10, hAngle = 30 and
        // mAngle = 3.
        double h = (MaxDiap - MinDiap) / MajorTickCount;
        double hAngle = (double)(EndAngle - StartAngle) / MajorTickCount;
        double mAngle = hAngle / MinorTickCount;

        TickOffset = FontSize / 2;

        Rectangle sizeTextR;

        PenVALMETRA _pen = new PenVALMETRA(TicksColor, 2);
		double curRAngle=0;

        string curStr = "0";
        byte pow = 0; 
        // Finds the longest label text so the tick radii leave room for it.
        for (i = 0; i < MajorTickCount+1; i++)
        {
            double _Val = MinDiap + h * i;

            curStr = _Val.ToString("#0.##");
            if (curStr.Length > pow) pow = (byte)curStr.Length;

        }
        // Estimated label width. Three-character labels at FontSize 10 give ceil(3*10*0.7) = 21.
        int x1=(int)Math.Ceiling(pow * FontSize*0.7);


        // With cR 107, x1 21, TickOffset 5, and tick lengths 15 and 8, the radii come out as
        // MjTickUpR 71, MnTickUpR 64, TicksDwnR 56 and ArrowRad 50.
        MjTickUpR =cR - x1 - TickOffset;
        MjTickUpR = MjTickUpR - 10;
		
		MnTickUpR= cR - x1 - TickOffset- LengthMajorTick+LengthMinorTick;
		MnTickUpR = MnTickUpR - 10;
		
        TicksDwnR =cR - x1 - TickOffset- LengthMajorTick;
        TicksDwnR = TicksDwnR - 10;

		
        ArrowRad =cR - x1 - TickOffset- LengthMajorTick-WidthWarningZone-1;
        ArrowRad = ArrowRad - 10;			
		
        for (i = 0; i < MajorTickCount + 1; i++)
        {
            curRAngle = StartAngle + i * hAngle;		
			double curVal=MinDiap + h * i;		 	
			curStr = curVal.ToString("#0.##");
            // The label box starts at radius cR - 0.8*x1. It is shifted left by about half the
            // text width and up by about a line, so the text sits roughly centred on that point.
            int cX1=(int)Math.Round(cX + (cR-x1*0.8) * Math.Cos((curRAngle + 90)* x) - curStr.Length * FontSize * 0.4);
			int cY1=(int)Math.Round(cY + (cR-x1*0.8) * Math.Sin((curRAngle + 90) * x) - FontSize * 0.8);
				if (DigitalPos == 0)
				{
                    pow = 2;
					ChanValFont.Angle =(int) (-StartAngle - i * hAngle + 1);
                    if (ChanValFont.Angle >= 0) ChanValFont.Angle = -360;
				}
			sizeTextR = new Rectangle(cX1, cY1, 200, 100);
			
			_pen.Width = 2;
			Table.DrawLine(_pen,(int)Math.Round((cX + MjTickUpR * Math.Cos((curRAngle + 90) * x))), (int)Math.Round((cY + MjTickUpR * Math.Sin((curRAngle + 90) * x))),
										 (int)Math.Round((cX + TicksDwnR  * Math.Cos((curRAngle + 90) * x))), (int)Math.Round((cY + TicksDwnR  * Math.Sin((curRAngle + 90) * x))));	

			_pen.Width = 1;	
			// Minor ticks fill the division before this major tick, stepping back by mAngle. The
			// first major has none, and each gap gets MinorTickCount-1 ticks.
			if(i>0)
			for (int j=1;j<MinorTickCount;j++)
			{				
				Table.DrawLine(_pen,(int)Math.Round((cX + MnTickUpR * Math.Cos((curRAngle + 90-j*mAngle) * x))), (int)Math.Round((cY + MnTickUpR * Math.Sin((curRAngle + 90-j*mAngle) * x))),
										 (int)Math.Round((cX + TicksDwnR  * Math.Cos((curRAngle + 90-j*mAngle) * x))), (int)Math.Round((cY + TicksDwnR  * Math.Sin((curRAngle + 90-j*mAngle) * x))));	
			}
						
		
			Table.DrawString(curStr,ChanValFont, FontColor,sizeTextR);
        }


		_pen.Dispose(); _pen=null;
        
        Brush arrowBrush;

         arrowBrush = new SolidBrush(WarningZoneColor);
        // Each zone is rebuilt from the current centre and TicksDwnR, so it follows size changes.
        // Its wedge reaches the centre until the inner face trims it to a band.
        foreach (AWzone wz in WarningZones)
        {
             wz.ReCalcZone();
             e.Graphics.FillPolygon(arrowBrush, wz.Points.ToArray());
        }

        arrowBrush.Dispose();

        arrowBrush = new SolidBrush(AlarmZoneColor); 
        foreach (AWzone wz in AlarmZones)
        {
             wz.ReCalcZone();
             e.Graphics.FillPolygon(arrowBrush, wz.Points.ToArray());
        }

        arrowBrush.Dispose();


        // The inner face, out to ArrowRad+1, covers the inner part of the zone wedges. It also
        // gives the needle a plain background.
        Polygon.Clear();

        if ((EndAngle - StartAngle) < 180)
            Polygon.Add(new Point(cX, cY));



        for (int RAngle = StartAngle + 90; RAngle < EndAngle + 91; RAngle++)
        {
            newX = (int)Math.Round((cX + (ArrowRad+1) * Math.Cos(RAngle * x)));
            newY = (int)Math.Round((cY + (ArrowRad+1) * Math.Sin(RAngle * x)));

            if ((newX != prevX || newY != prevY) || (RAngle == 180))
            {
                Polygon.Add(new Point(newX, newY));

                prevX = newX;
                prevY = newY;

            }
        }

        gaugeBrush = new SolidBrush(GaugeColor);
        e.Graphics.FillPolygon(gaugeBrush, Polygon.ToArray());
        gaugeBrush.Dispose();
		
		// Needle half-width scales with the face. Integer division happens before Ceiling, so cR
		// 107 gives 10.
		ArrowWidth=(int)Math.Ceiling((double)(cR / 10));
		// Uses false because the face was just repainted, so the needle must be drawn even at an
		// unchanged tip.
		RedrowArrow(false);
    }



  /// <summary>
  /// A coloured band in value units, tied to its gauge for range limits and geometry.
  /// </summary>
  public class AWzone
            {
                public AGPgauge ParentGauge;

                private double pStartValue = 0;

                public double StartValue
                {
                    set
                    {
                        // An out-of-range start falls back to MinDiap and an out-of-range end to
                        // MaxDiap. AddWarningZone(-5, 150) on a 0..100 gauge therefore covers the
                        // whole scale.
                        if (value < ParentGauge.MinDiap || value > ParentGauge.MaxDiap) pStartValue = ParentGauge.MinDiap;
                        else pStartValue = value;
                    }
                    get { return pStartValue; }
                }

                private double pEndValue = 0;

                public double EndValue
                {
                    set
                    {
                        if (value < ParentGauge.MinDiap || value > ParentGauge.MaxDiap) pEndValue = ParentGauge.MaxDiap;
                        else pEndValue = value;
                    }
                    get { return pEndValue; }

                }

                /// <summary>
                /// ParentGauge is set first because both setters read its range.
                /// </summary>
                public AWzone(AGPgauge Pg, double StartVal, double EndVal)
                {
                    ParentGauge = Pg;
                    StartValue = StartVal;
                    EndValue = EndVal;
                }
                public List<Point> Points = new List<Point>();


                /// <summary>
                /// Converts values to angles the same way RedrowArrow does, then builds a wedge
                /// from the centre plus one point per degree at TicksDwnR. With 0..100 over
                /// 30..330, the values 70..90 span angles 240..300.
                /// </summary>
                public void ReCalcZone()
                {
                    int prevX = 0; int prevY = 0; int newX = 0; int newY = 0;
                    double x = 0.017453292519943295;
                   double K =(ParentGauge.MaxDiap - ParentGauge.MinDiap) / (ParentGauge.EndAngle- ParentGauge.StartAngle);
                   int aStart= ParentGauge.StartAngle + (int)Math.Round((this.StartValue - ParentGauge.MinDiap) / K);
                    int aEnd= ParentGauge.StartAngle + (int)Math.Round((this.EndValue - ParentGauge.MinDiap) / K);

                    Points.Clear();

                    this.Points.Add(new Point(ParentGauge.cX, ParentGauge.cY));

                    for (int RAngle = aStart + 90; RAngle < aEnd + 91; RAngle++)
                    {
                        newX =(int)Math.Round((ParentGauge.cX + ParentGauge.TicksDwnR * Math.Cos(RAngle * x)));
                        newY = (int)Math.Round((ParentGauge.cY + ParentGauge.TicksDwnR* Math.Sin(RAngle * x)));

                        if ((newX != prevX || newY != prevY) || (RAngle == 180))
                        {
                            this.Points.Add(new Point(newX, newY));

                            prevX = newX;
                            prevY = newY;
                        }
                    }

                }
        }

    }
}
