namespace FENRELIX.Code.GUI
{
    // What a component asks its screen to do when activated: the screen polls Activated in handleCommands,
    // acts on m_type/m_value, then clears it (directly or through onActivated, which also runs the callback).
    public class ComponentCommand
    {
        public delegate void Callback();

        public string m_type;
        public string m_value;
        public Callback m_callback;

        public bool Activated { get; set; }

        public ComponentCommand(string type)
        {
            m_type = type;
        }

        public void onActivated()
        {
            Activated = false;
            if (m_callback != null)
            {
                m_callback();
            }
        }
    }
}
