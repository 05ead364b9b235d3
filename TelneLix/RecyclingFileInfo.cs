/*
 * A plain value record holding file, dwgc and root strings plus a date.
 */
using System;

namespace TelneLix
{
    public struct RecyclingFileInfo
    {
        public string file;
        public string dwgc;
        public string root;
        public DateTime date;
    }
}
