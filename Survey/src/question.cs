using System.Collections.Generic;

namespace Survey
{
   /// <summary>
   /// Children are held in items, so one question forms a tree.
   /// </summary>
   internal class question
    {
       public string oringal_key;

       public string key;

        //类型 1:选项 2:输入
       public int type;
 
        //标题
       public string title;
        //依赖项, 进入该问题必须要有key
       public string depend_key;

        //条款跳转, 如果选到该选项则跳转到跳转key, 再见例外
       public string jump_key;

        //输入依赖项, 必须获取到输入key, 才会显示该条目
        public string  input_key;

        /// <summary>
        /// Starts empty, so adding or looping over sub-items needs no null check.
        /// </summary>
        public List<question> items = new List<question>();
    }


}
