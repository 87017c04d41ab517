/*
 * Plain record of one log entry: date, id, configuration id, file, error text, action and numeric
 * type.
 */
using System;
using Finisar.SQLite;
using ObdeDex;
using ElraRel;
using BravaTec;
using SyvoZa;

namespace PelteVik
{
    public class Eventlog
    {

      public DateTime date;
      public int id = 0;
      public String id_configuration = "";
      public String file = "";
      public String error = "";
      public String action = "";
      public int type = 0;
    }
}
