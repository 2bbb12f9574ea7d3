namespace Registrator_RMT59_V2.Visual_components
{
    using System.Windows.Forms;

    /// <summary>
    /// Base of the mnemo-screen components: the kind of component (saved with it and checked on
    /// load) and whether it is the selected one, whose border blinks on each repaint. A component
    /// never takes the focus: the keys stay with the screen form.
    /// </summary>
    public class BasePMTcomponent : UserControl
    {
        public ComponentType Type;
        public bool Selected = false;

        public BasePMTcomponent()
        {
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}
