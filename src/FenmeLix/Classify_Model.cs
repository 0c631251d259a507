using UnityEngine;

namespace FenmeLix
{
    public enum Classify_Model
    {
        /// <summary>
        /// all = 0 and TagLimit = 9 bound the categories 1 to 8.
        /// </summary>
        all = 0,
        //装修风格
        yaoxian = 1, //腰线
        huapian = 2, //花片
        qiangmian = 3, //墙面板
        beijingqiang = 4, //背景墙
        dimian = 5, //地面
        bodaxian = 6, //波打线
        pinghua = 7, //平花
        jiaohua = 8, //角花
        TagLimit = 9,
    }
}
