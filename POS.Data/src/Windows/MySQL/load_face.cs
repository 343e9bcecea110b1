/*
 * Pairs member and IC_ID strings with an IntPtr; nothing here frees what it points to.
 */
using System;

namespace POS.Windows.MySQL
{
    public class load_face
    {

        public string MI_ID { get; set; }

        public string IC_ID { get; set; }
        public IntPtr intPtr { get; set; }
    }
}
