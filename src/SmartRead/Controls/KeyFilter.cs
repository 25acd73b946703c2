/*
 * An IMessageFilter that drops one hotkey message and calls the MessageCaught handlers when a
 * message with code 0x0101 carries the Escape key. That Escape message still returns false, so it
 * also reaches its window as usual.
 */
using System.Runtime.CompilerServices;
using OpenNETCF.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace ZalbeRio.SmartRead.Controls
{
    /// <summary>
    ///    Simple IMessageFilter class for catching ESC key and route it to a given delegate 
    /// </summary>
    public class KeyFilter : IMessageFilter
    {
        public delegate void MessageEvent();			
        private MessageEvent m_eventHandler = null;			

        public event MessageEvent MessageCaught
        {
            // Adding and removing lock on the filter instance, so subscriptions made at the same
            // time do not overwrite each other's delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_eventHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_eventHandler -= value;
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            int key;

            // Ignore WM_HOTKEY
            if (m.Msg == 0x0312) 
            {
                key = m.WParam.ToInt32();
                // Returning true consumes this hotkey; any other hotkey value falls through and is
                // passed on.
                if (key == 0x0002)
                    return true;
            }

            if (m.Msg == 0x0101)
            {
                key = m.WParam.ToInt32();
                if (key == (int)System.Windows.Forms.Keys.Escape && m_eventHandler != null)
                {	 
                    m_eventHandler();
                }
            }      
            return false;
        }
    }
}
