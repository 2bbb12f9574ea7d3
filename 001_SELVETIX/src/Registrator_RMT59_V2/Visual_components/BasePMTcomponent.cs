namespace Registrator_RMT59_V2.Visual_components
{
    using System.Windows.Forms;

    /// <summary>
    /// Base of the mnemo-screen components: the kind of component (saved with it and checked on
    /// load) and whether it is the selected one, whose border blinks on each repaint.
    /// </summary>
    public class BasePMTcomponent : UserControl
    {
        public ComponentType Type;
        public bool Selected = false;
    }
}
