// Stand-in for CommonLib.Translate of the maker's shared library CommonLib, which cannot be had.
namespace CommonLib.Translate
{
    public class Translate
    {
        /// <summary>显示名称；这里没有翻译表，返回原名</summary>
        public string GetTranslate(string name)
        {
            return name;
        }
    }
}
