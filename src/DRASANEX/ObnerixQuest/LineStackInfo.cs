/*
 * Holds the state of one line stack: its line count, attribute, columns left before automatic
 * release, lines kept on success, release progress and icon position.
 */
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
    public class LineStackInfo {
        public int stackLineCount;		//スタックライン数
        public int stackAttribute;		//スタック属性
        public int autoRelease;			//自動解放までの残り列数
        public int compStackLineCount;	//スタック成功時に残すスタックライン数
        public int releaseCount;		//何列目か？
        public int releaseRow;			//解放行
        public int grade;				//消した行数
        public Vector3 iconPos;			//スタック状況のアイコンボックスの表示位置

        /// <summary>
        /// releaseRow is not set here, so it keeps the field default of zero.
        /// </summary>
        public LineStackInfo( int count, int attribute, int comp, int AutoRelease, Vector3 pos ) {
            stackLineCount = count;
            stackAttribute = attribute;
            autoRelease    = AutoRelease;
            compStackLineCount = comp;

            releaseCount = 0;
            grade        = 0;
            iconPos      = pos;
        }
    }
}
