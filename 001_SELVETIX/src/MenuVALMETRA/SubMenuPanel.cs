/*
 * Maintains one panel of a cascading menu: an ordered list of MenuItemClass items that it sizes,
 * lays out, draws on a shared GraphicsVALMETRA surface and navigates by mouse and keyboard. Redraw
 * measures the items and derives the panel's size and position from the parent item. It also keeps
 * the selection on an active, visible item and, when the panel is taller than MenuRect, shows a
 * scrolling window of items; assigning Rect then places each item. Open submenus hang off
 * SelectedItem.NextPanel: an unfocused panel forwards clicks and keys down that chain and redraws
 * it after itself, while Hide hands focus back up and asks ancestors to repaint the uncovered
 * area. An optional trailing "add" item is kept last by AddItem, DelItem and ClearItems.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using OpenNETCF.Drawing;
using DrawingVALMETRA;

namespace MenuVALMETRA
{
	public class SubMenuPanel
	{
		public string Name="Меню";
		/// <summary>
		/// Owning menu; it receives LastError from caught exceptions and provides the control
		/// background used to erase hidden panels.
		/// </summary>
		public MainMenu BaseMenu;
		public MenuItemClass ParentItem;
		/// <summary>
		/// Area the panel must fit in; Redraw truncates the item list when the panel is taller than
		/// this and shifts it up or left to keep its bottom and right edges inside. Copied from the
		/// parent item, or 1024x768 for a root panel.
		/// </summary>
		public Rectangle MenuRect=new Rectangle(0,0,20,20);
        /// <summary>
        /// Chooses where Redraw places a submenu: Intersect puts it inside the parent panel's
        /// client area, Paging puts it beside the parent item.
        /// </summary>
        public SubMenuPositionEnum Position;

        public bool Numerical;

        /// <summary>
        /// С нуля -- если истина, то нумеруется с нуля
        /// </summary>
        public bool ZeroBased=false;
        /// <summary>
        /// Prepended to each visible item's number when Numerical is set, e.g. prefix "A" gives A1,
        /// A2 (A0, A1 when ZeroBased).
        /// </summary>
        public string PrefixNumerical="";

		public bool Changed=false;
		private bool bCanAdded=false;
		public bool CanAdded 
		{
			set
			{
				if (value!=bCanAdded)
				{
					// Cleared before adding so AddItem appends the add item at the very end
					// instead of inserting it before the current last item; the new value is
					// stored only after the list is updated.
					bCanAdded=false;
					lock (this) 
					{
						lock (Items.SyncRoot)
						{
							if (value)
							{
								ItemToAdd=AddItem(Style.AddItemString);
								// The add item runs CanAddedFunc when executed; later AddItem
								// calls insert before it, so it stays last.
								ItemToAdd.ExecuteItem=CanAddedFunc;
							}
							else
							{
								if (ItemToAdd!=null)
								{
									lock (Items.SyncRoot)
									{
										Items.Remove(ItemToAdd);
									}
									ItemToAdd=null;
								}
							}
						}
					}
					bCanAdded=value;
				}
			}
			get
			{
				return bCanAdded;
			}
		}
		public Menu_ExecuteItem_Handler CanAddedFunc;

		public MenuStyleClass Style;
	
		private Rectangle pRect=new Rectangle(0,0,20,20);
		public Rectangle Rect
		{
			set
			{
				try
				{
					// Assigning Rect recomputes every sub-rectangle and all item positions.
					// Example with BorderWidth 2, CaptionHigh 25 and value (0,0,200,100):
					// CaptionRect (2,2,196,24), ClientRect (2,27,196,71).
					pRect=value;
					if (CaptionVisible)
					{
						CaptionRect=new Rectangle( pRect.X+Style.BorderWidth,
							pRect.Y+Style.BorderWidth,
							pRect.Width-Style.BorderWidth*2,
							this.CaptionHigh-1
							);
						CaptionNameRect=new Rectangle(CaptionRect.X+4,CaptionRect.Y+1,CaptionRect.Width-5,CaptionRect.Height-2);
					}
					else
					{
						// CaptionHigh is already 0 here when the caption is hidden (Redraw sets
						// it), so the client area starts right under the border.
						CaptionRect=new Rectangle(
							pRect.X+Style.BorderWidth,
							pRect.Y+Style.BorderWidth,
							pRect.Width-Style.BorderWidth*2,
							0
							);
						CaptionNameRect=new Rectangle(CaptionRect.X+4,CaptionRect.Y+1,CaptionRect.Width-5,0);
					}
					ClientRect=new Rectangle(
						pRect.X+Style.BorderWidth,
						pRect.Y+Style.BorderWidth+CaptionHigh,
						pRect.Width-Style.BorderWidth*2,
						pRect.Height-Style.BorderWidth*2-CaptionHigh
						);

					ItemsWidth=ClientRect.Width-Style.ItemsBrOffset*2-Style.ItemsLeftBrOffset;

					// Расчет координато Item-ов панели
					int x=ClientRect.X+Style.ItemsBrOffset+Style.ItemsLeftBrOffset;
					int y;
					int w=ItemsWidth;
					int h=ItemsHigh;
					int z=0;
					int j=0;
					lock (Items.SyncRoot)
					{
						foreach (MenuItemClass item in Items)
						{
							// When truncated, only items inside FirstItemIndex..LastItemIndex get
							// a position; z counts only placed visible items, so hidden ones leave
							// no gap and the window's first row sits at the top of the client
							// area.
							if (!Truncated || (j>=FirstItemIndex && j<=LastItemIndex))
							{
								if (item.Visible)
								{
                                    y = ClientRect.Y + Style.ItemsBrOffset + (ItemsHigh+Style.ItemsOffset) * z;
									item.Rect=new Rectangle(x,y,w,h);
									z++;
								};
							}
							j++;
						}
					}
					// Конум расчетов координат
				}
				catch (Exception e) 
				{ 
					// Errors are recorded on the owning menu instead of leaving the setter.
					BaseMenu.LastError="Rect.set: "+e.Message;
				}
			}
			get
			{
				return pRect;
			}
		}

		public int ItemsCount
		{
			get
			{
				return (Items.Count);
			}
		}

		private ArrayList Items=new ArrayList();
		/// <summary>
		/// Scratch list rebuilt by Redraw when truncating: the visible items in Items order, used
		/// to page the window.
		/// </summary>
		private ArrayList VisibleItems=new ArrayList();

		private int ItemsWidth=20;
		/// <summary>
		/// Default heights; Redraw recomputes both from the style fonts before assigning Rect.
		/// </summary>
		private int CaptionHigh=25;
		private int ItemsHigh=18;
		public bool CaptionVisible=true;
		private Rectangle CaptionRect=new Rectangle(0,0,20,5);
		private Rectangle CaptionNameRect=new Rectangle(1,1,18,3);
		public Rectangle ClientRect=new Rectangle(0,0,20,5);

		/// <summary>
		/// Set by Redraw when not all visible items fit in MenuRect; FirstItemIndex and
		/// LastItemIndex then bound the shown window as inclusive indexes into Items, and
		/// ItemsTVisCount is the number of rows that fit.
		/// </summary>
		public bool Truncated;
		private int ItemsTVisCount;
		private int FirstItemIndex;
		private int LastItemIndex;

		/// <summary>
		/// Выбранный в данный момент айтен
		/// </summary>
		public int SelectedIndex=-1;
		public MenuItemClass SelectedItem
		{
			get
			{
				// Reading the property also repairs SelectedIndex: -1 for an empty list, and
				// clamped to the last index when items were removed.
				if (Items.Count==0)
				{
					SelectedIndex=-1;
				}
				if (SelectedIndex<0)
				{
					return null;
				}
				lock (Items.SyncRoot)
				{
					if (SelectedIndex>=Items.Count)
					{
						SelectedIndex=Items.Count-1;
					}
				}
				return (MenuItemClass)Items[SelectedIndex];
			}
		}
		public bool Focused=false;
		public bool Visible=false;
	
		public Menu_SetVal_Handler EscProcedure;
		public Menu_BeforeRedraw_Handler BeforeRedraw;

		private GraphicsVALMETRA PlotArea;
		/// <summary>
		/// Trailing item created while CanAdded is true; null otherwise.
		/// </summary>
		private MenuItemClass ItemToAdd;

		public SubMenuPanel(string Name, MenuItemClass ParentItem,GraphicsVALMETRA PlotArea,MenuStyleClass Style,MainMenu BaseMenu)
		{
			this.BaseMenu=BaseMenu;
			this.ParentItem=ParentItem;
			this.Name=Name;
			this.PlotArea=PlotArea;
			this.Style=Style;
			if (ParentItem!=null)
			{
				this.MenuRect=ParentItem.MenuRect;
			}
			else
			{
				this.MenuRect=new Rectangle(0,0,1024,768);
			};
		}
		public SubMenuPanel(string Name, MenuItemClass ParentItem,GraphicsVALMETRA PlotArea,MainMenu BaseMenu)
			: this(Name,ParentItem,PlotArea,new MenuStyleClass(),BaseMenu)
		{}

		public SubMenuPanel(string Name,GraphicsVALMETRA PlotArea,MainMenu BaseMenu)
			: this(Name,null,PlotArea,new MenuStyleClass(),BaseMenu)
		{}
		public SubMenuPanel(string Name,GraphicsVALMETRA PlotArea,MenuStyleClass Style,MainMenu BaseMenu)
			: this(Name,null,PlotArea,Style,BaseMenu)
		{}

		public SubMenuPanel CreateFromThis(string Name)
		{
			// Creates a root panel (no parent item) that shares this panel's drawing surface,
			// style and owning menu.
			return (new SubMenuPanel(Name,null,this.PlotArea,this.Style,this.BaseMenu));
		}

		
		public MenuItemClass AddItem(String Name
			)
		{
			lock (this)
			{
				MenuItemClass iItem=new MenuItemClass(Name,this,PlotArea,Style);
				lock (Items.SyncRoot)
				{
					// With the add item present, new items go just before it so it stays last.
					if (!CanAdded)
					{
						Items.Add(iItem);
					}
					else
					{
						Items.Insert(Items.Count-1,iItem);
					}
				}
				return (iItem);
			}
		}
		public void DelItem(int Index)
		{
			if (Index<0)
			{
				return;
			}
			lock (this)
			{
				if (Index<Items.Count)
				{
					lock (Items.SyncRoot)
					{
						// When the add item is present it sits at the last index, which this
						// overload refuses to remove.
						if (!CanAdded)
						{
							Items.RemoveAt(Index);
						}
						else
						{
							if (Index<Items.Count-1)
							{
								Items.RemoveAt(Index);
							}
						}
					}
				}
			}
		}
		public void DelItem(MenuItemClass Item)
		{
			lock (this)
			{
				// The add item can only be removed by setting CanAdded to false.
				if (Item!=ItemToAdd)
				{
					lock (Items.SyncRoot)
					{
						Items.Remove(Item);
					}
				}
			}
		}

		public void SelectItemByName(string Iname)
		{
			int i;
			lock (this)
			{
				// The loop does not stop at a match, so with duplicate names the last one is
				// selected; no match leaves the selection unchanged.
				for (i=0;i<Items.Count;i++)
				{
					if (((MenuItemClass)Items[i]).Name==Iname)
					{
						this.SelectedIndex=i;
					}
				}
			}
		}

		public int IndexOf(MenuItemClass Item)
		{
			int result;
			lock (Items.SyncRoot)
			{
				result=Items.IndexOf(Item);
			}
			return (result);
		}

		public MenuItemClass GetItem(int Index)
		{
			// An empty list also resets the selection to none.
			if (Items.Count==0)
			{
				SelectedIndex=-1;
				return null;
			}
			if (Index<0) 
			{
				return(null);
			}
			lock (Items.SyncRoot)
			{
				if (Index<Items.Count) 
				{
					return ((MenuItemClass)Items[Index]);
				}
				else
				{
					return null;
				}
			}
		}

		public void ClearItems()
		{
			lock (Items.SyncRoot)
			{
				Items.Clear();
				Items.TrimToSize();
				// The add item survives clearing and ends up as the only entry.
				if (ItemToAdd!=null)
				{
					Items.Add(ItemToAdd);
				}
			}
		}

		/// <summary>
		/// Перерисовывает панель
		/// </summary>
		public void Redraw()
		{
			// Called before the panel lock is taken, so the handler can change items or settings
			// that this redraw then uses.
			if (BeforeRedraw!=null)
			{
				BeforeRedraw(this);
			}
			lock (this)
			{
				try
				{
					// Определяем максимальную ширину итема
					int MaxNameWidth=Name.Length*(int)Math.Ceiling(Style.CaptionFont.Size);
					int ItemWidth=0;

					int ItemCounter=0;
					// Numbering counts only visible items, starting at 1 unless ZeroBased; e.g.
					// items A, hidden B, C get 1 and 2.
					if (!ZeroBased)
					{
						ItemCounter++;
					}

					lock (Items.SyncRoot)
					{
						foreach (MenuItemClass cItem in Items)
						{
							cItem.CurType=ItemCurViewEnum.None;
							if (cItem.Visible)
							{
								if (Numerical)
								{
									cItem.NumericalString=PrefixNumerical+ItemCounter.ToString();
								}
								// The add item is shown without a number.
								if ((CanAdded)&&(cItem==ItemToAdd))
								{
									cItem.Numerical=false;
								}
								else
								{
									cItem.Numerical=Numerical;
								}
								ItemWidth=cItem.MinNeedWidth();
								if (MaxNameWidth<ItemWidth)
								{
									MaxNameWidth=ItemWidth;
								}
								ItemCounter++;
							}
						}
					}

					// Далее производим расчет ширинны и высоты панели...
					int Width=MaxNameWidth+(Style.ItemsBrOffset+Style.BorderWidth)*2+Style.ItemsLeftBrOffset+10;
					
					// The caption is 12 pixels taller than its font size, or 0 when hidden.
					if (CaptionVisible)
					{
                        CaptionHigh = (int)Math.Floor(Style.CaptionFont.Size +12); 
					}
					else
					{
						CaptionHigh=0;
					}

                    // Row height follows the item font, e.g. 8 pt gives 18 pixels.
                    ItemsHigh = (int)Math.Floor(Style.ItemFont.Size + 10);
					
					// Находим количество видимых ItemOв в панеле;
					int VisItemsCount=0;
					lock (Items.SyncRoot)
					{
						foreach (MenuItemClass cItem in Items)
						{
							if (cItem.Visible)
							{
								VisItemsCount++;
							}
						}
					}

					// А затем то, что необходимо...
					int Height=
						CaptionHigh+(Style.ItemsBrOffset+Style.BorderWidth)*2+
						(ItemsHigh+Style.ItemsOffset)*VisItemsCount;

					// Height counts rows for all visible items; e.g. caption 22, ItemsBrOffset 2,
					// BorderWidth 2, five rows of 18 with ItemsOffset 2 give 22+8+100 = 130.
					int X=0;
					int Y=0;

					if (ParentItem!=null)
					{
						// Intersect places the submenu inside the parent panel's client area, 10
						// pixels right and 1 down; Paging puts it beside the parent item,
						// overlapping its right edge by 5 pixels. Any other position leaves 0,0
						// before the edge checks below.
						if (Position==SubMenuPositionEnum.Intersect)
						{
							if (ParentItem.ParentPanel!=null)
							{
								X=ParentItem.ParentPanel.ClientRect.X+10;
								Y=ParentItem.ParentPanel.ClientRect.Y+1;
							}
						}
						if (Position==SubMenuPositionEnum.Paging)
						{
							X=ParentItem.Rect.Right-5;
							Y=ParentItem.Rect.Y;
						}
					}
					else
					{
						// A root panel keeps the position of its current Rect.
						X=this.Rect.X;
						Y=this.Rect.Y;
					}
						
					if ((this.SelectedIndex<0)&&(VisItemsCount>0))
					{
						this.SelectedIndex=0;
					}

					int tmp;
					if (SelectedIndex>=ItemsCount)
					{
						SelectedIndex=ItemsCount-1;
					}
					// Walks backwards with wrap-around until an active, visible item is selected,
					// giving up after a full circle when none qualifies.
					tmp=SelectedIndex;
					while (!SelectedItem.Active ||! SelectedItem.Visible)
					{
						if ((SelectedIndex)>0)
						{
							SelectedIndex--;
						}
						else
						{
							SelectedIndex=this.ItemsCount-1;
					}
						if (tmp==this.SelectedIndex) 
						{ 
							break;
						}
					}

					// Если высота окна вылезает за линии высоты menu
					// в этом случае рассчитываем и формируем видимые ItemOвы
					if (Height>MenuRect.Height)
					{
						this.Truncated=true;
						Height=MenuRect.Height;

						// Rows that fit in MenuRect; e.g. height 100 with caption 22, borders 8
						// and rows of 20 gives 70/20 = 3 rows and a panel height of 22+8+60+1 =
						// 91.
						ItemsTVisCount=(int)Math.Floor((double)((Height-CaptionHigh-(Style.ItemsBrOffset+Style.BorderWidth)*2)/(ItemsHigh+Style.ItemsOffset)));
						Height=CaptionHigh+(Style.ItemsBrOffset+Style.BorderWidth)*2+(ItemsHigh+Style.ItemsOffset)*ItemsTVisCount+1;

						VisibleItems.Clear();
						VisibleItems.TrimToSize();
						lock (Items.SyncRoot)
						{
							foreach (MenuItemClass cItem in Items)
							{
								if (cItem.Visible)
								{
									VisibleItems.Add(cItem);
								}
							}
						}
						// Pages of ItemsTVisCount visible items are stepped until the one holding
						// the selection is found; the last page is aligned to the end so it stays
						// full. E.g. 7 visible items, 3 rows: selection 5 shows visible 3..5,
						// selection 6 shows 4..6. A selected item that is not visible (index -1)
						// shows the first page.
						int idx=VisibleItems.IndexOf(SelectedItem);
                        int cur_higtest_index = ItemsTVisCount - 1;
                        while (idx>cur_higtest_index)
						{
                            cur_higtest_index += ItemsTVisCount;
                            if (cur_higtest_index >= VisibleItems.Count)
                            {
                                cur_higtest_index = VisibleItems.Count - 1;
                                break;
                            }
						}

                        // Window bounds are converted back to indexes into Items, which also
                        // counts hidden items.
                        LastItemIndex = IndexOf((MenuItemClass)VisibleItems[cur_higtest_index]);
                        FirstItemIndex = IndexOf((MenuItemClass)VisibleItems[cur_higtest_index - ItemsTVisCount + 1]);
					}
					else
					{
						Truncated=false;
					};

                    #region Проверка, не выползла ли панель в левую, правую, верхнюю или нижную области
					
					// Проверка, не выползла ли панель в левую, правую, верхнюю или нижную области
					if ((Y+Height)>MenuRect.Bottom)
					{
						// Only the bottom and right edges are checked: the panel is shifted up or
						// left to end at MenuRect's edge.
						Y=MenuRect.Bottom-Height;
					}

					if ((X+Width)>MenuRect.Right)
					{
						X=MenuRect.Right-Width;
					}
                    #endregion

                    #region Рисование

					// Truncated forces the assignment even at the same size, because the window
					// may have moved and item positions must be recomputed.
					if ((Rect.Width!=Width) || (Rect.Height!=Height) || (Rect.X!=X) || (Rect.Y!=Y) || Truncated)
					{
						// Устанавливаем новое значение переменной PanelRect
						// Она используетмя при рассчетах координат
						Rect=new Rectangle(X,Y,Width,Height);
					}

					// Отрисовываем панель...
					Visible=true;
					// The whole Rect is filled with the border colour and the client area painted
					// over it, leaving a BorderWidth frame.
					PlotArea.FillRectangle(Style.BorderColor,Rect);
					PlotArea.FillRectangle(Style.BackColor,ClientRect);
					if (this.CaptionVisible)
					{
						PlotArea.FillRectangle(Style.CaptionColor,CaptionRect);
						PlotArea.DrawString(
							Name,
							Style.CaptionFont,
							Style.CaptionFontColor,
							CaptionNameRect
							);
					}
					// The first and last visible items in the whole list are found; the window's
					// top row is marked Up when items lie above it, and its bottom row Down when
					// items lie below. CurType was reset to None for every item earlier in this
					// method.
					if (this.Truncated)
					{
						// Назначаем индикацию указателей для обрезанного меню
						int FirstIndex=-1;
						int LastIndex=-1;
						for (int i=0;i<ItemsCount;i++)
						{ 
							if (GetItem(i).Visible)
							{
								if (FirstIndex==-1)
								{
									FirstIndex=i;
								}
								else
								{
									LastIndex=i;
								}
							}	
						}
						if (this.FirstItemIndex>FirstIndex)
						{
							GetItem(FirstItemIndex).CurType=ItemCurViewEnum.Up;
						}
						if (this.LastItemIndex<LastIndex)
						{
							GetItem(LastItemIndex).CurType=ItemCurViewEnum.Down;
						}
					}
					// Производим рисование ItemОв
					int z=0;
					lock (Items.SyncRoot)
					{
						foreach (MenuItemClass cItem in Items)
						{
							// Items outside the window are not drawn and are flagged as not drawn;
							// the item at SelectedIndex is drawn highlighted.
							if (!this.Truncated || (z>=this.FirstItemIndex && z<=this.LastItemIndex))
							{
								if (z==SelectedIndex)
								{
									cItem.Redraw(true);
								}
								else
								{
									cItem.Redraw(false);
								}
							}
							else
							{
								cItem.Drowed=false;
							}
							z++;
						}
					}
                    #endregion
				}
				catch (Exception e)
				{
					BaseMenu.LastError="Redraw panel: "+e.Message;
				}

				// An unfocused panel has an open submenu below it in the chain, which is redrawn
				// after this panel so it stays on top.
				if (!Focused)
				{
					if (SelectedItem!=null)
					{
						if (SelectedItem.NextPanel!=null)
						{
							SelectedItem.NextPanel.Redraw();
						}
					}
				}
			}
		}

		/// <summary>
		/// Обработка события MouseDown
		/// </summary>
		public bool OnMouseDown(System.Object sender,MouseEventArgs e)
		{
			bool Commanded=false;

			// Определяем попадает ли точка клика в нужную панель...
			if (Rect.Contains(e.X,e.Y))
			{
				// A child panel may overlap this one, so an unfocused panel first offers the click
				// down its open submenu chain and stops if a child took it.
				if (!Focused)
				{
					if (SelectedItem!=null)
					{
						if (SelectedItem.NextPanel!=null)
						{
							Commanded=SelectedItem.NextPanel.OnMouseDown(sender,e);
						}
					}
					if (Commanded)
					{
						return(Commanded);
					}
				}
				// Any click inside the panel counts as handled, even when it hits no item.
				Commanded=true;

				// Если да, то находим Item, в котором находится точка клика
				int SelectItem=-1;
				foreach (MenuItemClass cItem in Items)
				{
					// Only active, visible items in the current window can be hit.
					if (cItem.Visible && cItem.Active)
					{
						// Проверка на наличие индексов...
						if (!Truncated || ((Items.IndexOf(cItem)>=FirstItemIndex)&&(Items.IndexOf(cItem)<=LastItemIndex)))
						{
							if (cItem.Rect.Contains(e.X,e.Y))
							{
								SelectItem=IndexOf(cItem);
								break;
							}
						}
					}
				}

				// Если нашли, перерисовываем
				bool DoIt=true;
				// A click on an unfocused panel focuses it and redraws the whole menu; DoIt false
				// keeps that click from executing an item.
				if (!Focused)
				{
					DoIt=false;
					Focused=true;
					BaseMenu.ReDraw();
				}
				if (SelectItem!=-1)
				{
					// Производим перерисовку выбраного итема
					int TempSelectedIndex=SelectedIndex;
					// Changing the selection unhighlights the old item; clicking the already
					// selected item executes it, so selecting and executing take two clicks.
					if (SelectedIndex!=SelectItem)
					{
						// Перерисовка предидущего Итема
						SelectedItem.Redraw(false);
						SelectedIndex=SelectItem;
					};

					if (Truncated)
					{
						// In a truncated panel, a click on the rightmost 20 pixels of the window's
						// first or last row scrolls. The selection moves one step past that edge,
						// skipping inactive or hidden items with wrap-around, and a full Redraw
						// moves the window.
						if ((SelectedIndex<=FirstItemIndex)||(SelectedIndex>=LastItemIndex))
						{
							if (e.X>(SelectedItem.Rect.X+SelectedItem.Rect.Width-20))
							{
								int idx=SelectedIndex;
								if (SelectedIndex==FirstItemIndex)
								{
									if ((this.SelectedIndex)>0)
									{
										this.SelectedIndex--;
									}
									else
									{
										this.SelectedIndex=this.ItemsCount-1;
									}
								};
								while ((!SelectedItem.Active || !SelectedItem.Visible) && idx!=SelectedIndex)
								{
									if ((this.SelectedIndex)>0)
									{
										this.SelectedIndex--;
									}
									else
									{
										this.SelectedIndex=this.ItemsCount-1;
								}
								};		

								if (SelectedIndex==LastItemIndex)
								{
									if ((this.SelectedIndex)<(this.ItemsCount-1))
									{
										this.SelectedIndex++;
									}
									else
									{
										this.SelectedIndex=0;
									}
								};
								while ((!SelectedItem.Active || !SelectedItem.Visible) && idx!=SelectedIndex)
								{
									if ((this.SelectedIndex)<(this.ItemsCount-1))
									{
										this.SelectedIndex++;
									}
									else
									{
										this.SelectedIndex=0;
									}
								};
								Redraw();
								return Commanded;
							}
						}
					}

					if (this.SelectedIndex!=TempSelectedIndex)
					{
						SelectedItem.Redraw(true);
					}

					else
					{
						if (DoIt)
						{
							SelectedItem.Execute();
						}
					}
				}
			}
			else 
				if (!Focused)
			{
				// Outside this panel, an unfocused panel still passes the click to its open
				// submenu, which may lie outside it.
				if (SelectedItem!=null)
				{
					if (SelectedItem.NextPanel!=null)
					{
						Commanded=SelectedItem.NextPanel.OnMouseDown(sender,e);
					}
				}
			}
			return(Commanded);
		}

		/// <summary>
		/// Показывает панель с ее предидущими действиями...
		/// </summary>
		public void Show()
		{
			// Отображаем панель
			this.Visible=true;
			// Being focused, the following Redraw does not repaint any submenu of the selected
			// item.
			this.Focused=true;
			this.Changed=false;
			this.Redraw();
		}

		/// <summary>
		/// Сравнивает пересечение экранной прямоугольной области с панелью,
		/// и если есть пересечение, перерисовывает панель.
		/// Нужна для устранения дефекта, когда при помещении субселекта поверх
		/// выбранного пункта - в некоторых случаях лапелька подсвечивалась 
		/// некорректно.
		/// Вызывается рекурсивно сверху 
		/// </summary>
		public void RedrawIfIntersect(Rectangle rect)
		{
			// Вначале проверим квадрат захлата родительского айтема
			if (Rect.Top<rect.Top && Rect.Left<rect.Left && Rect.Bottom>rect.Bottom && Rect.Right>rect.Right)
			{
				// When rect lies strictly inside this panel, redrawing this panel alone covers it,
				// so the walk up the parents stops.
				Redraw();
			}
			else
			{
				// Otherwise ancestors repaint first and this panel afterwards if it overlaps rect,
				// so deeper panels end up on top.
				if (this.ParentItem!=null && this.ParentItem.ParentPanel!=null)
				{
					this.ParentItem.ParentPanel.RedrawIfIntersect(rect);
				}
				if (this.Rect.IntersectsWith(rect))
				{
					Redraw();
				}
			}
		}

		/// <summary>
		/// Скрывает панель, и все ее подпанели,
		/// в том числе и родительскую...
		/// </summary>
		public void Hide()
		{
			// Focus returns to the parent panel so input stops being forwarded past it; the freed
			// area is erased with the control background and the parent chain repaints what it
			// covered. A root panel is only marked invisible, not erased.
			Focused=false;
			// Перерисовывает и переводит фокус в родительскую панель
			if (this.ParentItem!=null && this.ParentItem.ParentPanel!=null)
			{
				this.ParentItem.ParentPanel.Focused=true;
				PlotArea.FillRectangle(BaseMenu.BaseControl.BackColor,this.Rect);
				// Производим рекурсивный вызов функции перерисовки
				// формы, в случае пересечения данных форм.
				this.ParentItem.ParentPanel.RedrawIfIntersect(Rect);
			}
			this.Visible=false;
		}

		public void FillHide()
		{
			// Erases the panel's area without changing Visible or Focused.
			PlotArea.FillRectangle(BaseMenu.BaseControl.BackColor,this.Rect);
		}

		/// <summary>
		/// Обработка событий нажатия на клавиши
		/// </summary>
		public void OnMenuKeyDown(KeyEventArgs e)
		{
			// Keys go to the deepest focused panel: an unfocused panel passes them down its open
			// submenu chain.
			if (!Focused)
			{
				if (SelectedItem!=null)
				{
					if (SelectedItem.NextPanel!=null)
					{
						SelectedItem.NextPanel.OnMenuKeyDown(e);
						return;
					}
				}
			}

			// Начинаем анализ нажатой клавиши
			// Клавиша выбора предидущего Item
			if (e.KeyCode==Keys.Up)
			{
				// Up moves backwards with wrap-around, skipping inactive or hidden items for at
				// most a full circle; a selection leaving the truncated window triggers a full
				// Redraw to move the window before the new item is highlighted.
				if (SelectedItem!=null)
				{
					SelectedItem.Redraw(false);
					int oldSel=this.SelectedIndex;
					if ((this.SelectedIndex)>0)
					{
						this.SelectedIndex--;
					}
					else
					{
						this.SelectedIndex=this.ItemsCount-1;
					};
					while ((!SelectedItem.Active || !SelectedItem.Visible) && oldSel!=SelectedIndex)
					{
						if ((this.SelectedIndex)>0)
						{
							this.SelectedIndex--;
						}
						else
						{
							this.SelectedIndex=this.ItemsCount-1;
					}
					};
					
					if (Truncated)
					{
						if (SelectedIndex<FirstItemIndex || SelectedIndex>LastItemIndex)
						{
							Redraw();
						}
					}
					SelectedItem.Redraw(true);
				}
			}
			// Клавиша выбора следующего елемента...
			else if (e.KeyCode==Keys.Down)
			{
				// Down mirrors Up, moving forwards and wrapping from the last item to 0.
				if (SelectedItem!=null)
				{
					SelectedItem.Redraw(false);
					int oldSel=this.SelectedIndex;
					if ((this.SelectedIndex)<(this.ItemsCount-1))
					{
						this.SelectedIndex++;
					}
					else
					{
						this.SelectedIndex=0;
					};
					while ((!SelectedItem.Active || !SelectedItem.Visible) && oldSel!=SelectedIndex)
					{
						if ((this.SelectedIndex)<(this.ItemsCount-1))
						{
							this.SelectedIndex++;
						}
						else
						{
							this.SelectedIndex=0;
						}
					};
					
					if (Truncated)
					{
						if (SelectedIndex<FirstItemIndex || SelectedIndex>LastItemIndex)
						{
							Redraw();
						}
					}
					SelectedItem.Redraw(true);
				}
			}
			// Клавиша "Ввода" - переход на субменю или выполнение чего-либо
			else if (e.KeyCode==Keys.Return || e.KeyCode==Keys.Right)
			{
				// Return and Right both execute the selected item.
				if (SelectedItem!=null)
				{
					SelectedItem.Execute();
				}
			}
			// Назад к родительской панели... или выход...
			else if (e.KeyCode==Keys.Left)
			{
				// Left closes a submenu and then calls EscProcedure; on a root panel it only calls
				// EscProcedure.
				if (this.ParentItem!=null)
				{
					this.Hide();
					if (EscProcedure!=null)
						EscProcedure();
				}
				else if (EscProcedure!=null)
				{
					EscProcedure();
				}

			}
		}
	}
}
