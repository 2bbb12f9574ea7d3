/*
 * Represents one menu entry and paints it onto a GraphicsVALMETRA surface. Redraw paints the name,
 * an optional value (text from GetValStr or a colour swatch) and a pointer glyph, using different
 * colours when the entry is selected. Assigning Rect runs RecalcRects, which splits the entry into
 * name and value areas. Because that split reads GetValStr, GetValColor, ValColor and ValueLength,
 * those should be set before Rect. While the parent panel is focused, Redraw can start a timer
 * that calls RefreshValSection to repaint only the value area. Both methods lock on the item.
 * Execute runs the ExecuteItem callback and then may open NextPanel.
 */
using System;
using System.Drawing;
using System.Threading;
using DrawingVALMETRA;

namespace MenuVALMETRA {
    /// <summary>
    /// Класс пункта меню
    /// </summary>
    public class MenuItemClass {
        /// <summary>
        /// Width reserved at the right edge for the pointer glyph; subtracted in RecalcRects and
        /// added in MinNeedWidth.
        /// </summary>
        private const int PictSize = 10; // размер картинки перехода

        /// <summary>
        /// Initial areas used only until Rect is assigned; the pRect initializer does not go
        /// through the setter, so RecalcRects has not run yet.
        /// </summary>
        private Rectangle NameRect = new Rectangle(1, 1, 35, 18);
        public Rectangle ValRect = new Rectangle(37, 1, 33, 18);

        public string Name {
            get { return pName; }
            set {
                if (value != pName) {
                    pName = value;
                }
            }
        }
        /// <summary>
        /// With Numerical set, NumericalString "3" and name "Пункт", this yields "3. Пункт"; the
        /// result is used both for drawing and for width estimation.
        /// </summary>
        public string ActualName {
            get {
                string s = "";
                if (Numerical) {
                    s = NumericalString + ". " + pName;
                }
                else {
                    s = pName;
                }
                return s;
            }
        }

        /// <summary>
        /// Setting this recomputes NameRect and ValRect from the current value callbacks; callbacks
        /// assigned afterwards leave those areas stale until Rect is set again.
        /// </summary>
        public Rectangle Rect {
            get { return pRect; }
            set {
                pRect = value;
                RecalcRects();
            }
        }

        public bool Active = true;
        public bool Visible = true;
        private string pName = "Пункт";
        private Rectangle pRect = new Rectangle(0, 0, 70, 20);
        public MainMenu BaseMenu;
        public SubMenuPanel ParentPanel;
        public Rectangle MenuRect;
        public object ItemObject;
        public object ItemObject1;
        public object[] ItemObjectCollection;
        /// <summary>
        /// When not None, this selects a scroll arrow (Up/Down) in Redraw and takes precedence over
        /// the Next/Exec glyph chosen by Type.
        /// </summary>
        public ItemCurViewEnum CurType = ItemCurViewEnum.None;
        public ItemTypeEnum Type = ItemTypeEnum.Next;
        public bool Drowed;
        public MenuStyleClass Style;
        public bool Selected = false;
        public bool Numerical = false;
        public string NumericalString = "";
        public SubMenuPanel NextPanel;
        public Menu_GetStrVal_Handler GetValStr;
        public bool AutoUpdate = false;
        public int AutoUpdatePeriod = 1000;
        /// <summary>
        /// Created lazily by Redraw and cleared and disposed by RefreshValSection once the parent
        /// panel loses focus.
        /// </summary>
        private Timer UpdateThread = null;
        public int ValueLength = 50;
        public Menu_GetColorVal_Handler GetValColor;
        public Menu_ExecuteItem_Handler ExecuteItem;
        //параметры редактирования значения
        public byte ItemType;
        public Color ValColor = Color.Empty; //цвет для примера
        public double MinVal = 0D;
        public double MaxVal = 100D;
        private GraphicsVALMETRA PlotArea;

        /// <summary>
        /// MenuRect and BaseMenu are copied from the parent; without a parent, MenuRect defaults to
        /// 1024x768 and BaseMenu stays null, and that null is what CreateNextPanel then passes on.
        /// </summary>
        public MenuItemClass(string Name, SubMenuPanel ParentPanel, GraphicsVALMETRA PlotArea, MenuStyleClass Style) {
            this.ParentPanel = ParentPanel;
            this.Name = Name;
            this.PlotArea = PlotArea;
            this.Style = Style;
            if (ParentPanel != null) {
                this.MenuRect = ParentPanel.MenuRect;
                this.BaseMenu = ParentPanel.BaseMenu;
            }
            else {
                MenuRect = new Rectangle(0, 0, 1024, 768);
            }
        }

        public MenuItemClass(string Name, SubMenuPanel ParentPanel, GraphicsVALMETRA PlotArea)
            : this(Name, ParentPanel, PlotArea, new MenuStyleClass()) {
        }

        public SubMenuPanel CreateNextPanel(string Name) {
            NextPanel = new SubMenuPanel(Name, this, PlotArea, Style, this.BaseMenu);
            return NextPanel;
        }

        /// <summary>
        /// Fills the whole Rect with the background or selection colour, so nothing remains of the
        /// previous paint. The value source is chosen in the order GetValStr, GetValColor, then a
        /// non-empty ValColor.
        /// </summary>
        public void Redraw() {
            if (Visible) {
                lock (this) {
                    // An inactive item is never painted as selected, and the reset persists into
                    // later RefreshValSection calls.
                    if (!Active) {
                        Selected = false;
                    }
                    if (Selected) {
                        PlotArea.FillRectangle(Style.ItemSelColor, Rect);
                        PlotArea.DrawString(ActualName, Style.ItemFontSel, Style.ItemFontSelColor,
                                            NameRect); // Закрашиваем прямоугольник фоном, выводим название по центру
                        if (GetValStr != null) {
                            PlotArea.DrawString(GetValStr(), Style.ItemFont, Style.ItemFontSelValColor,
                                                ValRect); // Закрашиваем прямоугольник фоном под значение 
                        }
                        else if (GetValColor != null) {
                            PlotArea.FillRectangle(GetValColor(), ValRect);
                        }
                        else if (ValColor != Color.Empty) {
                            PlotArea.FillRectangle(ValColor, ValRect);
                        }
                    }
                    else {
                        PlotArea.FillRectangle(Style.BackColor, Rect);
                        PlotArea.DrawString(ActualName, Style.ItemFont, Style.ItemFontColor,
                                            NameRect); // Закрашиваем прямоугольник фоном, выводим название по центру
                        if (GetValStr != null) {
                            PlotArea.DrawString(GetValStr(), Style.ItemFont, Style.ItemFontValColor,
                                                ValRect); // Закрашиваем прямоугольник фоном под значение 
                        }
                        else if (GetValColor != null) {
                            PlotArea.FillRectangle(GetValColor(), ValRect);
                        }
                        else if (ValColor != Color.Empty) {
                            PlotArea.FillRectangle(ValColor, ValRect);
                        }
                    }
                    Drowed = true;

                    //Запускаем автообновление
                    if (AutoUpdate && ParentPanel.Focused && (GetValStr != null) && (UpdateThread == null)) {
                        UpdateThread = new Timer(RefreshValSection, null, 1000, AutoUpdatePeriod);
                    }
                    //Выводим значок выбора пункта
                    switch (CurType) {
                        case ItemCurViewEnum.None:
                            switch (Type) {
                                case ItemTypeEnum.Next:
                                    // The division is done on integers before the cast, so for a
                                    // height of 21 the glyph is placed 10 pixels below Rect.Y.
                                    PlotArea.TRMenuPointer(Rect.Right - PictSize,
                                                           Rect.Y + (int)Math.Ceiling((double)(Rect.Height / 2)),
                                                           Style.ItemSymbColor, 1, 0);
                                    break;
                                case ItemTypeEnum.Exec:
                                    PlotArea.TRMenuPointer(Rect.Right - PictSize,
                                                           Rect.Y + (int)Math.Ceiling((double)(Rect.Height / 2)),
                                                           Style.ItemSymbColor, 1, 1);
                                    break;
                            }
                            break;
                        // Scroll arrows are drawn at the top edge (Up) or the bottom edge (Down)
                        // instead of the Next/Exec pointer.
                        case ItemCurViewEnum.Up:
                            PlotArea.TRPointer(Rect.Right - PictSize, Rect.Y + 1, Style.ItemSymbColor, 2, 1);
                            break;
                        case ItemCurViewEnum.Down:
                            PlotArea.TRPointer(Rect.Right - PictSize, Rect.Bottom - 1, Style.ItemSymbColor, 3, 1);
                            break;
                    }
                }
            }
        }

        public void Redraw(bool Selected) {
            this.Selected = Selected;
            Redraw();
        }

        /// <summary>
        /// Timer callback, running on a thread-pool thread. Interlocked.Exchange lets only one
        /// callback take and dispose the timer after focus is lost. A later Redraw while the panel
        /// is focused can start a new timer.
        /// </summary>
        private void RefreshValSection(Object state) {
            if (!ParentPanel.Focused) {
                Timer t = Interlocked.Exchange(ref UpdateThread, null);
                if (t != null) {
                    t.Dispose();
                }
                return;
            }
            // Skips updates until Redraw has painted the item at least once, so the value is never
            // drawn onto an unpainted area.
            if (!Drowed) {
                return;
            }
            if (Visible) {
                lock (this) {
                    if (GetValStr != null) {
                        if (Selected) {
                            // Only ValRect is cleared before the new text is drawn, which erases
                            // the old value without repainting the name or the glyph.
                            PlotArea.FillRectangle(Style.ItemSelColor, ValRect);
                            PlotArea.DrawString(GetValStr(), Style.ItemFont, Style.ItemFontSelValColor, ValRect);
                                // Закрашиваем прямоугольник фоном под значение 
                        }
                        else {
                            PlotArea.FillRectangle(Style.BackColor, ValRect);
                            PlotArea.DrawString(GetValStr(), Style.ItemFont, Style.ItemFontValColor, ValRect);
                                // Закрашиваем прямоугольник фоном под значение 
                        }
                    }
                    else if (GetValColor != null) {
                        PlotArea.FillRectangle(GetValColor(), ValRect);
                    }
                }
            }
        }

        /// <summary>
        /// Минимальная требуемая ширина пункта
        /// </summary>
        public int MinNeedWidth() {
            int valsize = 0;
            // Example: the name "Пункт" (5 characters) with font size 10 gives 5*8=40; with
            // GetValStr set and ValueLength 50 the result is 50+40+10+15=115.
            int namesize = ActualName.Length*(int)Math.Ceiling((double)(Style.ItemFont.Size - 2));
            if (GetValStr != null) {
                valsize = ValueLength;
            }
            else if (GetValColor != null) {
                // A colour swatch always reserves 50, whatever ValueLength is. A ValColor-only
                // item reserves no value width here, although RecalcRects does reserve ValueLength
                // for it.
                valsize = 50;
            }
            return valsize + namesize + PictSize + 15;
        }

        /// <summary>
        /// Обработчик вызова
        /// </summary>
        public void Execute() {
            // Changed is set on the parent before the callback runs, and the callback's return
            // value decides whether NextPanel opens. Without a callback, a NextPanel always opens.
            bool CanExecuteNext = true;
            if (ExecuteItem != null) {
                if (ParentPanel != null) {
                    ParentPanel.Changed = true;
                }
                CanExecuteNext = ExecuteItem(this);
            }
            if (NextPanel != null) {
                if (CanExecuteNext) {
                    if (ParentPanel != null) {
                        // Unfocusing the parent also makes its items' refresh timers dispose
                        // themselves on their next tick.
                        ParentPanel.Focused = false;
                        ParentPanel.Changed = true;
                    }
                    NextPanel.Show();
                }
            }
        }

        private void RecalcRects() {
            int Width;
            if (GetValStr != null) {
                // Example: Rect width 120 and ValueLength 50 give Width=55, so NameRect starts at
                // X+3 with width 55 and ValRect starts at X+57 with width 120-3-55-10=52.
                Width = pRect.Width - 5 - ValueLength - PictSize;
            }
            else if ((GetValColor != null) || (ValColor != Color.Empty)) {
                Width = pRect.Width - 5 - ValueLength - PictSize;
            }
            else {
                // With no value source the name takes almost everything: for width 120, Width=105
                // and ValRect shrinks to 120-3-105-10=2 pixels.
                Width = pRect.Width - 5 - PictSize;
            }
            NameRect = new Rectangle(pRect.X + 3, pRect.Y + 1, Width,
                                     pRect.Height - 2); // Точный прямоугольник, где находится название
            ValRect = new Rectangle(pRect.X + 2 + Width, pRect.Y + 1, pRect.Width - 3 - Width - PictSize,
                                    pRect.Height - 2); // Прямоуг. где находится значение
        }
    }
}
