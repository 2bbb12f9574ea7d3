/*
 * Describes and drives a simple menu drawn onto a WinForms control. MenuStyleClass holds the
 * colours, fonts, offsets and add-item text used for drawing, and CopyStyleFrom assigns them from
 * another style. MainMenu creates a graphics context from the control and builds the root
 * SubMenuPanel with that context, its style and itself. It then forwards showing, key presses,
 * mouse presses and redraws to that root panel. Key handling reports problems as a returned string
 * rather than throwing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DrawingVALMETRA;
using OpenNETCF.Drawing;

namespace MenuVALMETRA
{
    //Класс, содержащий все необходимые поля для управления выводом и управлением "простым" меню

    public class MenuStyleClass
    {
        public Color CaptionColor = Color.Black;
        public FontEx CaptionFont = new FontEx("GenericSansSerif", 10, FontStyle.Bold);
        public Color CaptionFontColor = Color.Gold;

        public int BorderWidth = 2;
        public Color BorderColor = Color.MediumBlue;

        public Color BackColor = Color.Silver;
        /// <summary>
        /// Has no initializer, so it starts at 0 unless CopyStyleFrom or a caller sets it.
        /// </summary>
        public int ItemsOffset; //Отступ до слова Итемов
        public Color ItemSelColor = Color.MediumBlue;

        public FontEx ItemFont = new FontEx("GenericSansSerif", 9, FontStyle.Regular);
        public FontEx ItemFontSel = new FontEx("GenericSansSerif", 9, FontStyle.Bold);

        public Color ItemFontSelColor = Color.Gold;
        public Color ItemFontColor = Color.Black;
        public Color ItemFontSelValColor = Color.Yellow;
        public Color ItemFontValColor = Color.Tomato;

        public Color ItemSymbColor = Color.Black;

        public int ItemsBrOffset = 1;
        public int ItemsLeftBrOffset = 10; //'[' на 10 пикселов левее начала прямоугольника по умолчанию

        public string AddItemString = "Добавить"; //Строка, выводимая вместо списка для добавления новых элементов




        //Конструктор
        public MenuStyleClass()
        {
        }

        //Метод-Конструктор - заполняет стиль из другой ссылки
        public void CopyStyleFrom(MenuStyleClass SourceMenu)
        {
            //Меняем стили
            this.CaptionColor = SourceMenu.CaptionColor;
            this.CaptionFont = SourceMenu.CaptionFont;
            this.CaptionFontColor = SourceMenu.CaptionFontColor;

            this.BorderWidth = SourceMenu.BorderWidth;
            this.BorderColor = SourceMenu.BorderColor;

            this.BackColor = SourceMenu.BackColor;
            this.ItemSelColor = SourceMenu.ItemSelColor;

            this.ItemFont = SourceMenu.ItemFont;
            this.ItemFontSel = SourceMenu.ItemFontSel;

            this.ItemFontSelColor = SourceMenu.ItemFontSelColor;
            this.ItemFontColor = SourceMenu.ItemFontColor;
            this.ItemFontSelValColor = SourceMenu.ItemFontSelValColor;
            this.ItemFontValColor = SourceMenu.ItemFontValColor;

            this.ItemSymbColor = SourceMenu.ItemSymbColor;
            this.ItemsOffset = SourceMenu.ItemsOffset;
            this.ItemsBrOffset = SourceMenu.ItemsBrOffset;
            this.ItemsLeftBrOffset = SourceMenu.ItemsLeftBrOffset;

            this.AddItemString = SourceMenu.AddItemString;
        }
    }






    //Адрес панели меню
    public class MainMenu
    {
        public Control BaseControl; //Контрол для вывода информации
        //Грани прямоугольника, в который вписываем меню
        public Rectangle MenuRect;

        public SubMenuPanel BaseNode; //Меню

        //Вид меню
        public MenuStyleClass BaseMenuStyle;

        /// <summary>
        /// Created once in the constructor and handed to the root panel, so the menu and the panel
        /// draw through the same context.
        /// </summary>
        GraphicsVALMETRA PlotArea;
        /// <summary>
        /// Guards Dispose so the graphics context is released at most once, whether Dispose is
        /// called directly or from the finalizer.
        /// </summary>
        private bool Disposed = false;

        /// <summary>
        /// Cleared at the start of each OnMenuKeyDown. Any text present once the root panel has
        /// handled the key is returned as the error.
        /// </summary>
        public string LastError = "";

        public MainMenu(string Name, Control BaseControl, Rectangle rc, MenuStyleClass Style)
        {
            this.BaseControl = BaseControl;

            //Создаем Графический Контекст из контрола
            PlotArea = GraphicsVALMETRA.FromControl(BaseControl);

            MenuRect = rc;
            BaseMenuStyle = Style;
            // The root panel receives the style object itself, not a copy, so later changes to
            // BaseMenuStyle are seen by the panel.
            BaseNode = new SubMenuPanel(Name, PlotArea, BaseMenuStyle, this);

            BaseNode.MenuRect = MenuRect;
            // Rect starts with zero size at the menu's top-left corner, while MenuRect covers the
            // whole area. For rc = (10, 20, 200, 100), Rect becomes (10, 20, 0, 0).
            BaseNode.Rect = new Rectangle(MenuRect.X, MenuRect.Y, 0, 0);
        }
        /// <summary>
        /// Uses the control's whole client area and a default style.
        /// </summary>
        public MainMenu(string Name, Control BaseControl)
            : this(Name, BaseControl, BaseControl.ClientRectangle, new MenuStyleClass())
        {
        }
        public MainMenu(string Name, Control BaseControl, Rectangle rc)
            : this(Name, BaseControl, rc, new MenuStyleClass())
        {
        }


        ~MainMenu()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!this.Disposed)
            {
                if (this.PlotArea != null)
                {
                    this.PlotArea.Dispose();
                    this.PlotArea = null;
                }
                this.Disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Does nothing if the root panel is already visible or there is no control. A hidden
        /// control is shown and repainted first, and the panel is then drawn over it.
        /// </summary>
        public void Show()
        {
            if (!BaseNode.Visible && BaseControl != null)
            {
                //Делаем основное меню видимым
                if (!BaseControl.Visible)
                {
                    BaseControl.Show();
                    BaseControl.Refresh();
                }
                BaseNode.Show();
            }
        }
        /// <summary>
        /// Returns an empty string on success. Key presses are ignored while the root panel is
        /// hidden. An exception from the panel becomes a message with a fixed prefix. Otherwise,
        /// any text left in LastError is returned.
        /// </summary>
        public string OnMenuKeyDown(KeyEventArgs e)
        {
            LastError = "";

            try
            {
                if (BaseNode.Visible)
                {
                    BaseNode.OnMenuKeyDown(e);
                }
            }
            catch (Exception ex) { return "Ошибка обработки нажатия кнопки в меню: " + ex.Message; }

            //Проверим, не было ли ошибки в меню
            if (LastError != "") { return LastError; }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Forwards mouse presses to the root panel without the visibility check that key presses
        /// get.
        /// </summary>
        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            BaseNode.OnMouseDown(sender, e);
        }

        public void ReDraw()
        {
            // Clears the menu area with the control's back colour first. A hidden root panel then
            // leaves an empty area, and a visible one is drawn onto a clean background.
            PlotArea.FillRectangle(BaseControl.BackColor, MenuRect);

            if (BaseNode.Visible)
            {
                BaseNode.Redraw();
            }
        }
    }

}
