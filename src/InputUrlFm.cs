/*
 * Dialog asking for the update-source URL; Url returns the typed text unchecked, possibly empty.
 */
using System;
using System.Windows.Forms;

namespace Evrinia.Update
{
    // 没有配置时询问更新源地址
    public partial class InputUrlFm : Form
    {
        public InputUrlFm()
        {
            InitializeComponent();
        }

        public string Url
        {
            get { return UrlTxt.Text; }
        }
    }
}
