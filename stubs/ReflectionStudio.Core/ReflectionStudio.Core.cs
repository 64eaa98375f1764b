// Stand-in for the ReflectionStudio.Core UI library, which can't be had here: only the members
// that the QUAVALOR document calls.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>Root of a document that a host window creates, sets up and shows.</summary>
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}

namespace Labs.Filtering
{
    public class FilteringDataGrid : DataGrid
    {
    }
}

namespace ReflectionStudio.Core.Events
{
    public static class Tracer
    {
        public static void Speak(string message)
        {
            Console.WriteLine(message);
        }

        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine(ex.Message + Environment.NewLine + message);
        }
    }
}

namespace ReflectionStudio.Core.Helpers
{
    /// <summary>Shows the wait cursor on the control while it lives.</summary>
    public class LongOperation : IDisposable
    {
        private Control m_Control;

        public LongOperation(Control control, string message)
        {
            m_Control = control;
            m_Control.Cursor = Cursors.Wait;
            Events.Tracer.Speak(message);
        }

        public void Dispose()
        {
            m_Control.Cursor = null;
        }
    }
}
