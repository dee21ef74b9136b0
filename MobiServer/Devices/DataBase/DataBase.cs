using System;using System.Collections.Generic;using System.Text;
namespace MobiServer.Devices.DataBase{    class DataBase    {        public DataBase()        {        }    }}
