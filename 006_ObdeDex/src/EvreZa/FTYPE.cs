/*
 * Tags a path as a file, a folder or unknown, numbered from one.
 */
namespace EvreZa
{
    public enum FTYPE { FILE=1, FOLDER=2, UNKNOWN=3 };

}
