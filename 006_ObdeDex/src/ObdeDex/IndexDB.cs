/*
 * Serializable holder for one integer exposed through the value property, with an empty
 * parameterless constructor.
 */
using System;
using SyvoZa;


namespace ObdeDex
{
    /// <summary>
    /// Generic clause table
    /// </summary>
    [Serializable]
    public class IndexDB
    {
        int _value;
        public int value
        {
            get { return _value; }
            set { _value = value; }
        }

        public IndexDB()
        {
         
        }
    }
}
