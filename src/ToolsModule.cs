/*
 * Runs an editor window on its own thread next to the game. LaunchEditor sets EditorLaunched and
 * starts a single-threaded-apartment thread, which Windows Forms needs for its UI. On that thread,
 * runEditor creates the form and runs its message loop until it closes. CloseEditor marshals Close
 * onto that thread through Invoke and swallows any exception, such as when the form does not exist
 * yet.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using IndieEngine.Components;

namespace IndieEngine
{
    public class ToolsModule
    {
        private static ToolsModule instance;

        private EditorForm editorForm;

        public static ToolsModule Get
        {
            get
            {
                return instance;
            }
        }

        public bool EditorLaunched
        {
            get;
            private set;
        }

        public ToolsModule()
        {
            instance = this;
        }

        public void LaunchEditor()
        {
            EditorLaunched = true;

            Thread t = new Thread(runEditor);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        private void runEditor()
        {
            editorForm = new EditorForm();

            Application.Run(editorForm);
        }

        public void CloseEditor()
        {
            try
            {
                editorForm.Invoke(new MethodInvoker(() =>
                {
                    editorForm.Close();
                }));
            }
            catch (Exception e)
            {
            }
        }
    }
}
