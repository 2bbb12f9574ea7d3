/*
 * Populates the device menu's panels for PID modules and their channels just before each panel
 * redraws, and stores edits when a panel is left. A list panel's selection decides what the next
 * panel shows. Each item of the next panel is then bound to a getter delegate for its displayed
 * text, a setter delegate or a raw object in ItemObject, and, for list choices, an option
 * collection. BeforeRedrawPIDPropertiesPanel and BeforeRedrawChanPropertiesPanel set the panel's
 * ParentItem, and the PID sub-panels, exit handlers and SetChName later read it back. On exit,
 * settings are saved only if the panel reports Changed; a failed save shows a dialog and redraws
 * the panel area the dialog covered.
 */
using System;
using System.Drawing;

using SELVETIX.Variables;
using Channal_class = SELVETIX.Variables.PeriferalsClass.Channal_class;

using MenuVALMETRA;
using Menu.VirtualKeyboard;

namespace RMTMenu
{
  public partial class RMT_Menu
  {
    /// <summary>
    /// Fills the panel with the data pens of the channel selected in PVIListPanel. It first clears
    /// the old entries, then fills items in order, one per pen. Any exception, including a missing
    /// selection, is swallowed, so the panel may be left only partly updated.
    /// </summary>
    void BeforeRedrawPVIDataListPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      try
      {
        Channal_class channal = (Channal_class)PVIListPanel.SelectedItem.ItemObject;
        int i;
        // The loop stops at ItemsCount - 1, so the last item keeps its visibility and object: with
        // 10 items, items 0 to 8 are hidden and cleared.
        for (i = 0; i < panel.ItemsCount - 1; i++)
        {
          panel.GetItem(i).Visible = false;
          panel.GetItem(i).ItemObject = null;
        }
        MenuVALMETRA.MenuItemClass item;
        int j = 0;
        // Enumeration runs under the collection's SyncRoot, so code that locks the same object
        // cannot change the pen list mid-loop.
        lock (channal.Data.SyncRoot)
        {
          foreach (DPenClass dpen in channal.Data)
          {
            item = panel.GetItem(j);
            // A null item means the panel has fewer slots than there are pens, and the remaining
            // pens are not shown.
            if (item == null)
              break;
            item.Name = dpen.Name;
            item.ItemObject = dpen;
            if (dpen != null)
              item.Visible = true;
            j++;
          }
        }
      }
      catch
      {
      }
    }
    /// <summary>
    /// Binds the properties panel to the module selected in PIDListPanel and titles it with a label
    /// plus the module name. The PID sub-panels and OnExitPIDPropertiesPanel read ParentItem, so
    /// this must run before them.
    /// </summary>
    void BeforeRedrawPIDPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      panel.ParentItem = PIDListPanel.SelectedItem;
      panel.Name = "Модуль: " + panel.ParentItem.Name;
    }
    /// <summary>
    /// Titles the panel with its parent item's name, so ParentItem must already be set when the
    /// panel redraws.
    /// </summary>
    void BeforeRedrawPID1DataPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      panel.Name = panel.ParentItem.Name;
    }
    void BeforeRedrawPID2DataPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      panel.Name = panel.ParentItem.Name;
    }
    /// <summary>
    /// Binds items 0 to 3 to the first Type 3 channel of the module held by PIDPropertiesPanel's
    /// ParentItem. Items 0 and 1 are list choices with getter, setter and options, and items 2 and
    /// 3 take keyboard-entered values. If the module has no such channel, the items keep their
    /// earlier bindings.
    /// </summary>
    void BeforeRedrawPIDCurr1(MenuVALMETRA.SubMenuPanel panel)
    {
      panel.Name = panel.ParentItem.Name;
      PeriferalsClass perif = PIDPropertiesPanel.ParentItem.ItemObject as PeriferalsClass;
      Channal_class ch = null;
      foreach (Channal_class curch in perif.Channal)
      {
        if (curch.Type == 3)
        {
          ch = curch;
          break;
        }
      }
      if (ch != null)
      {
        panel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SPVISrc);
        panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(ch.Set_PVISrc);
        panel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanPVISrc;
        panel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SPVIType);
        panel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(ch.Set_PVIType);
        panel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanPVIType;
        panel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SdPH);
        panel.GetItem(2).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ch.Set_dPH);
        panel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SdPL);
        panel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ch.Set_dPL);
      }
    }
      /// <summary>
      /// Binds the same four items as BeforeRedrawPIDCurr1, but the loop has no break, so it takes
      /// the last Type 3 channel rather than the first. With a single such channel, both methods
      /// bind the same one.
      /// </summary>
      void BeforeRedrawPIDCurr2(MenuVALMETRA.SubMenuPanel panel)
      {
        panel.Name = panel.ParentItem.Name;
        PeriferalsClass perif = PIDPropertiesPanel.ParentItem.ItemObject as PeriferalsClass;
        Channal_class ch = null;
        foreach (Channal_class curch in perif.Channal)
        {
          if (curch.Type == 3)
            ch = curch;
        }
        if (ch != null)
        {
          panel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SPVISrc);
          panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(ch.Set_PVISrc);
          panel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanPVISrc;
          panel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SPVIType);
          panel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(ch.Set_PVIType);
          panel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanPVIType;
          panel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SdPH);
          panel.GetItem(2).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ch.Set_dPH);
          panel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(ch.Get_SdPL);
          panel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ch.Set_dPL);
        }
      }
    /// <summary>
    /// Saves the module's settings only when something on the panel changed. If SaveSettings(true)
    /// returns false, a warning dialog is shown, and then the parent panel redraws wherever it
    /// intersects the dialog's rectangle.
    /// </summary>
    void OnExitPIDPropertiesPanel()
    {
      if (PIDPropertiesPanel.Changed)
        if (!(PIDPropertiesPanel.ParentItem.ItemObject as PeriferalsClass).SaveSettings(true))
        {
          Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
          PIDPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(
            new Rectangle(
                Message.Location.X,
                Message.Location.Y,
                Message.Size.Width,
                Message.Size.Height
                ));
        }
    }
    /// <summary>
    /// Lists every peripheral of Type 79 and links each one to PIDPropertiesPanel with the
    /// peripheral as its ItemObject. Because j counts only matches, matches fill consecutive slots:
    /// peripherals of types 0, 79, 79 land in items 0 and 1.
    /// </summary>
    void BeforeRedrawPIDListPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      int i;
      for (i = 0; i < panel.ItemsCount - 1; i++)
      {
        panel.GetItem(i).Visible = false;
        panel.GetItem(i).ItemObject = null;
      }
      MenuVALMETRA.MenuItemClass item;
      int j = 0;
      lock (Device.Periferals.SyncRoot)
      {
        foreach (PeriferalsClass periferal in Device.Periferals)
        {
          if (periferal.Type == 79)
          {
            item = panel.GetItem(j);
            if (item == null)
              break;
            item.Name = periferal.Name;
            item.NextPanel = PIDPropertiesPanel;
            item.ItemObject = periferal;
            item.Visible = true;
            j++;
          }
        }
      }
    }
    /// <summary>
    /// Runs when a module item is chosen. Items 0 and 1 of the next panel receive PIDs[0] and
    /// PIDs[1], which ExecutePIDreg later casts back to PIDreg_class. Items 4 and 5 are bound to
    /// the two discrete destination choices, and items 2 and 3 are not touched here.
    /// </summary>
    bool ExecutePID(MenuVALMETRA.MenuItemClass item)
    {
      PeriferalsClass perif = item.ItemObject as PeriferalsClass;
      item.NextPanel.GetItem(0).ItemObject = perif.PIDs[0];
      item.NextPanel.GetItem(1).ItemObject = perif.PIDs[1];
      item.NextPanel.GetItem(4).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(perif.Get_SPIDd1dest);
      item.NextPanel.GetItem(4).ItemObject = new Menu_SetListVal_Handler(perif.Set_PIDd1dest);
      item.NextPanel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanPIDdiskrdest;
      item.NextPanel.GetItem(5).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(perif.Get_SPIDd2dest);
      item.NextPanel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(perif.Set_PIDd2dest);
      item.NextPanel.GetItem(5).ItemObjectCollection = Constants_Enums.ChanPIDdiskrdest;
      return true;
    }
    /// <summary>
    /// Binds the regulator stored on the chosen item to items 0 to 16 of the next panel. List
    /// parameters get a getter, a setter and an option collection, while numeric ones get a
    /// keyboard setter.
    /// </summary>
    bool ExecutePIDreg(MenuVALMETRA.MenuItemClass item)
    {
      PeriferalsClass.PIDreg_class pid = item.ItemObject as PeriferalsClass.PIDreg_class;
      item.NextPanel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SSrrG);
      item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(pid.Set_SrrG);
      item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanPIDSrc;

      item.NextPanel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SSrSt);
      item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(pid.Set_SrSt);
      item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanPIDSrSt;
      item.NextPanel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGSt);
      item.NextPanel.GetItem(2).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rGSt);
      item.NextPanel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrHYS);
      item.NextPanel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rHYS);
      
      item.NextPanel.GetItem(4).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGHC);
      item.NextPanel.GetItem(4).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGHC);
      item.NextPanel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanPIDrGHC;
      item.NextPanel.GetItem(5).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGtP);
      item.NextPanel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGtP);
      item.NextPanel.GetItem(5).ItemObjectCollection = Constants_Enums.ChanPIDrGtP;
      item.NextPanel.GetItem(6).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGPr);
      item.NextPanel.GetItem(6).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rGPr);
      item.NextPanel.GetItem(7).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGPE);
      item.NextPanel.GetItem(7).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGPE);
      item.NextPanel.GetItem(7).ItemObjectCollection = Constants_Enums.YesNo;
      item.NextPanel.GetItem(8).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGti);
      item.NextPanel.GetItem(8).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rGti);
      item.NextPanel.GetItem(9).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGtd);
      item.NextPanel.GetItem(9).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rGtd);
      item.NextPanel.GetItem(10).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrPOH);
      item.NextPanel.GetItem(10).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rPOH);
      item.NextPanel.GetItem(11).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGtL);
      item.NextPanel.GetItem(11).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rGtL);
      item.NextPanel.GetItem(12).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGPd);
      item.NextPanel.GetItem(12).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(pid.Set_rGPd);

      // Items 13 and 14 hold the regulator object itself rather than delegates, which is the form
      // ExecutePID11 and ExecutePID12 expect when they cast their item's ItemObject.
      item.NextPanel.GetItem(13).ItemObject = pid;
      item.NextPanel.GetItem(14).ItemObject = pid;
      item.NextPanel.GetItem(15).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGA);
      item.NextPanel.GetItem(15).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGA);
      item.NextPanel.GetItem(15).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(16).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGSS);
      item.NextPanel.GetItem(16).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGSS);
      item.NextPanel.GetItem(16).ItemObjectCollection = Constants_Enums.OnOff;
      return true;
    }
    /// <summary>
    /// Splits the low four bits of rGi into the 0/1 flags rGi1 to rGi4 so each can be shown as an
    /// on/off choice. For example, rGi = 5 (binary 0101) gives flags 1, 0, 1, 0, and bits above bit
    /// 3 are ignored.
    /// </summary>
    bool ExecutePID11(MenuVALMETRA.MenuItemClass item)
    {
      PeriferalsClass.PIDreg_class pid = item.ItemObject as PeriferalsClass.PIDreg_class;
      pid.rGi1 = (byte)((pid.rGi & 1) == 1 ? 1 : 0);
      pid.rGi2 = (byte)((pid.rGi & 2) == 2 ? 1 : 0);
      pid.rGi3 = (byte)((pid.rGi & 4) == 4 ? 1 : 0);
      pid.rGi4 = (byte)((pid.rGi & 8) == 8 ? 1 : 0);
      item.NextPanel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGi1);
      item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGi1);
      item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGi2);
      item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGi2);
      item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGi3);
      item.NextPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGi3);
      item.NextPanel.GetItem(2).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGi4);
      item.NextPanel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGi4);
      item.NextPanel.GetItem(3).ItemObjectCollection = Constants_Enums.OnOff;
      return true;
    }
    /// <summary>
    /// Splits the low four bits of rGd into rGd1 to rGd4 in the same way: rGd = 12 (binary 1100)
    /// gives flags 0, 0, 1, 1.
    /// </summary>
    bool ExecutePID12(MenuVALMETRA.MenuItemClass item)
    {
      PeriferalsClass.PIDreg_class pid = item.ItemObject as PeriferalsClass.PIDreg_class;
      pid.rGd1 = (byte)((pid.rGd & 1) == 1 ? 1 : 0);
      pid.rGd2 = (byte)((pid.rGd & 2) == 2 ? 1 : 0);
      pid.rGd3 = (byte)((pid.rGd & 4) == 4 ? 1 : 0);
      pid.rGd4 = (byte)((pid.rGd & 8) == 8 ? 1 : 0);
      item.NextPanel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGd1);
      item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGd1);
      item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGd2);
      item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGd2);
      item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGd3);
      item.NextPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGd3);
      item.NextPanel.GetItem(2).ItemObjectCollection = Constants_Enums.OnOff;
      item.NextPanel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(pid.Get_SrGd4);
      item.NextPanel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(pid.Set_rGd4);
      item.NextPanel.GetItem(3).ItemObjectCollection = Constants_Enums.OnOff;
      return true;
    }
    /// <summary>
    /// Packs the flags back into one mask, with rGi1 as bit 0 up to rGi4 as bit 3, and any nonzero
    /// flag counts as set. Flags 1, 0, 1, 1 give 1 | 4 | 8 = 13 for Set_rGi. The regulator is read
    /// from PIDPropertiesPanel's current selection, so that selection must still be the item
    /// holding it.
    /// </summary>
    void OnExitPID1relPanel()
    {
      PeriferalsClass.PIDreg_class pid = PIDPropertiesPanel.SelectedItem.ItemObject as PeriferalsClass.PIDreg_class;
      byte tmp = (byte)(pid.rGi1 == 0 ? 0 : 1);
      tmp = (byte)(tmp | (byte)((byte)(pid.rGi2 == 0 ? 0 : 1) << 1));
      tmp = (byte)(tmp | (byte)((byte)(pid.rGi3 == 0 ? 0 : 1) << 2));
      tmp = (byte)(tmp | (byte)((byte)(pid.rGi4 == 0 ? 0 : 1) << 3));
      pid.Set_rGi(tmp);
    }
    /// <summary>
    /// Packs rGd1 to rGd4 into bits 0 to 3 the same way: flags 0, 1, 1, 0 give 2 | 4 = 6 for
    /// Set_rGd.
    /// </summary>
    void OnExitPID2relPanel()
    {
      PeriferalsClass.PIDreg_class pid = PIDPropertiesPanel.SelectedItem.ItemObject as PeriferalsClass.PIDreg_class;
      byte tmp = (byte)(pid.rGd1 == 0 ? 0 : 1);
      tmp = (byte)(tmp | (byte)((byte)(pid.rGd2 == 0 ? 0 : 1) << 1));
      tmp = (byte)(tmp | (byte)((byte)(pid.rGd3 == 0 ? 0 : 1) << 2));
      tmp = (byte)(tmp | (byte)((byte)(pid.rGd4 == 0 ? 0 : 1) << 3));
      pid.Set_rGd(tmp);
    }
    /// <summary>
    /// Binds the panel to the channel selected in ChanListPanel and decides which of items 6 to 28
    /// are shown or active. That depends on the channel type, whether its peripheral is external,
    /// and lookup tables indexed by the channel's typedat.
    /// </summary>
    void BeforeRedrawChanPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      byte val = 0;
      panel.ParentItem = ChanListPanel.SelectedItem;
      panel.Name = "" + panel.ParentItem.Name;
      byte type = (panel.ParentItem.ItemObject as Channal_class).Type;
      bool ExternalDevice = (panel.ParentItem.ItemObject as Channal_class).ParentPeriferal.ExternalDevice;
      PeriferalsClass tmpPer = (panel.ParentItem.ItemObject as Channal_class).ParentPeriferal;

      // Any nonzero channel type, or a channel on an external device, hides every item from 6 to
      // 28. Items 27 and 28 come back only for an external peripheral of Type 0.
      if (type != 0 || ExternalDevice)
      {
        for (int i = 6; i <= 28; i++)
        {
          panel.GetItem(i).Visible = false;
        }
        
        if (ExternalDevice && tmpPer.Type == 0)
          {
            panel.GetItem(27).Visible = true;
            panel.GetItem(28).Visible = true;
          }
      }
      else
      {
        Channal_class ch = panel.ParentItem.ItemObject as Channal_class;
        panel.GetItem(27).Visible = false;
        panel.GetItem(28).Visible = false;
        // Items 6 to 26 are all made visible first; the table pass below may then hide or
        // deactivate items 8 to 26.
        for (int i = 6; i < 27; i++)
        {
          panel.GetItem(i).Visible = true;
        }
        // Item i reads table column i - 8, so items 8 to 26 map to columns 0 to 18; item 12, for
        // example, reads column 4.
        for (int i = 8; i < 27; i++)
        {
          // For Type 79 modules, a table value of 1 means visible and active, 2 means visible but
          // inactive, and 3 means hidden. Any other value leaves the item visible with its
          // previous Active state. Channels with Index below 3 use ChanDatPIDConn, and the rest
          // use ChanDatPIDConnCalc.
          if (tmpPer.Type == 79)
          {
            if (ch.Index < 3)
              val = Constants_Enums.ChanDatPIDConn[(int)ch.typedat, i - 8];
            else
              val = Constants_Enums.ChanDatPIDConnCalc[(int)ch.typedat, i - 8];
            if (val == 1)
            {
              panel.GetItem(i).Visible = true;
              panel.GetItem(i).Active = true;
            }
            else
              if (val == 2)
              {
                panel.GetItem(i).Visible = true;
                panel.GetItem(i).Active = false;
              }
              else
              {
                if (val == 3)
                {
                  panel.GetItem(i).Visible = false;
                  panel.GetItem(i).Active = false;
                }
              }
          }
          else
          {
            // Other modules use ChanDatConn and change only Active: 1 enables the item, and any
            // other value disables it while it stays visible.
            val = Constants_Enums.ChanDatConn[(int)ch.typedat, i - 8];
            if (val == 1)
              panel.GetItem(i).Active = true;
            else
              panel.GetItem(i).Active = false;
          }
        }
        // This overrides the table result for item 11: it is active when Sxema is 1 on a Type 79
        // module, or when Sxema is 0 on any other module.
        if (tmpPer.Type == 79)
          panel.GetItem(11).Active = (ch.Sxema == 1);
        else
          panel.GetItem(11).Active = (ch.Sxema == 0);
        // Item 22's allowed range is 0.8 to 1.2 on Type 79 modules and 0.9 to 1.1 otherwise.
        if (tmpPer.Type == 79)
        {
          panel.GetItem(22).MaxVal = 1.2;
          panel.GetItem(22).MinVal = 0.8;
        }
        else
        {
          panel.GetItem(22).MaxVal = 1.1;
          panel.GetItem(22).MinVal = 0.9;
        }
        // On PMT49 devices, items 25 and 26 are hidden again after the loop above made them
        // visible.
        if (SELVETIX.Variables.Constants_Enums.DevType == SELVETIX.Variables.Constants_Enums.DeviceType.PMT49)
        {
          panel.GetItem(25).Visible = false;
          panel.GetItem(26).Visible = false;
        }
      }
    }
    /// <summary>
    /// Sets item 4's option collection from MdParTyp: types 1 to 3 use ChanMdBytePos32, while 0 or
    /// anything above 3 uses ChanMdBytePos16. It then shows items by MdCmd and MdAdrTyp. For
    /// example, MdCmd = 3 with MdParTyp = 4 shows items 3, 4 and 5, while MdCmd = 1 hides items 3
    /// and 4 but shows 5.
    /// </summary>
    void BeforeRedrawMdChPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
    {
      Channal_class ch = panel.ParentItem.ItemObject as Channal_class;

      panel.GetItem(4).NextPanel = null;

      if ((ch.MdParTyp == 0) || (ch.MdParTyp > 3))
      {
        panel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanMdBytePos16;

      }
      else
      {
        panel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanMdBytePos32;
      }

      panel.GetItem(1).Visible = (ch.MdCmd != 0);
      panel.GetItem(2).Visible = (ch.MdAdrTyp == 0);
      panel.GetItem(3).Visible = ((ch.MdCmd == 2) || (ch.MdCmd == 3));
      panel.GetItem(4).Visible = panel.GetItem(3).Visible;
      panel.GetItem(5).Visible = panel.GetItem(4).Visible;
      // Item 5 reuses item 4's visibility, which follows item 3's, as a branch. When items 3 and 4
      // are shown, item 5 needs MdParTyp 4; otherwise it appears only for MdCmd 1.
      if (panel.GetItem(5).Visible)
      {
        panel.GetItem(5).Visible = (ch.MdParTyp == 4);
      }
      else
      {
        panel.GetItem(5).Visible = (ch.MdCmd == 1);
      }
    }

    /// <summary>
    /// Saves the channel only when the panel changed. On failure it shows the warning dialog and
    /// redraws the parent panel where it overlaps the dialog.
    /// </summary>
    void OnExitChanPropertiesPanel()
    {
      if (ChanPropertiesPanel.Changed)
      {
        Channal_class ch = ChanPropertiesPanel.ParentItem.ItemObject as Channal_class;
        if (!ch.SaveSettings())
        {
          Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
          ChanPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(
            new Rectangle(
                Message.Location.X,
                Message.Location.Y,
                Message.Size.Width,
                Message.Size.Height
                ));
        }
      }
    }
    /// <summary>
    /// Renames the channel that owns the properties panel, reached through the selected item's
    /// ParentPanel.ParentItem. It refuses a name already used by another channel of the same
    /// peripheral; string == compares exact, case-sensitive text. On a duplicate it shows a
    /// warning, redraws and returns without renaming.
    /// </summary>
    void SetChName(string Name)
    {
      MenuVALMETRA.MenuItemClass tmpItem;
      Channal_class ch;

      tmpItem = ChanPropertiesPanel.SelectedItem;
      ch = tmpItem.ParentPanel.ParentItem.ItemObject as Channal_class;
      foreach (Channal_class tmpch in ch.ParentPeriferal.Channal)
      {
        // The cast to object makes this a reference comparison, so the channel is not matched
        // against itself and re-entering its current name is accepted.
        if (((object)tmpch != (object)ch) && (tmpch.Name == Name))
        {
          Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, 1);
          ChanPropertiesPanel.RedrawIfIntersect(
            new Rectangle(
                Message.Location.X,
                Message.Location.Y,
                Message.Size.Width,
                Message.Size.Height
                ));

          return;
        }
      }
      // DBName is read before Set_Name, so that for Type 2 channels the database update receives
      // the value held before the rename along with the channel.
      string Name1 = ch.DBName;

      ch.Set_Name(Name);

      if (ch.Type == 2)
      {
        Device.DataBase.Update(ch, Name1);
      }
    }
  }
}
