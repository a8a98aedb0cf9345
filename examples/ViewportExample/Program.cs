using System;
using System.Windows.Forms;
using FantasticMesh;

namespace ViewportExample
{
    /// <summary>
    /// A form holding the modeling viewport; the model file named on the command line is opened in it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var form = new Form { Text = "Viewport Example", ClientSize = new System.Drawing.Size(1000, 740) };
            var viewport = new ModelingViewport { Dock = DockStyle.Fill };
            form.Controls.Add(viewport);
            if (args.Length > 0)
            {
                viewport.Open(args[0]);
                viewport.ContinueOpenMethod();
            }
            Application.Run(form);
        }
    }
}
