/*
 * Looks up display text for a VTGUIMessage in the VTMessages resource set of this namespace, using
 * the enum member's name as the key.
 */
using System.Resources;
using Jp.Co.Sony.VersionupTool.GUI;

namespace Jp.Co.Sony.VersionupTool.CommonUtility
{
    /// <summary>
    /// 表示メッセージの取得（VTMessages.resx、キーは種別名）
    /// </summary>
    public static class VTMessageManager
    {
        private static ResourceManager _resource = new ResourceManager(typeof(VTMessageManager).Namespace + ".VTMessages", typeof(VTMessageManager).Assembly);

        /// <summary>
        /// メッセージを取得する
        /// </summary>
        /// <param name="message">メッセージ種別</param>
        /// <returns>メッセージ</returns>
        public static string getMessage(VTGUIMessage message)
        {
            // GetString returns null, not an exception, when no resource has that key.
            return _resource.GetString(message.ToString());
        }
    }
}
