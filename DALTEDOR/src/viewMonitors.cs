/*
 * Keeps a reference to the parent manager and offers the same two private helpers as alarmCams:
 * sending a platform message through the UI thread, and returning the first item of a given kind
 * from a list.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace DALTEDOR
{
    public class viewMonitors
    {
        windowAndViewManager m_pParent = null;
        public viewMonitors (windowAndViewManager pParent)
        {
            m_pParent = pParent;
        }
        ~viewMonitors()
        { }
        /// <summary>
        /// The reply stays null unless the message was sent before CallOnUiThread returned.
        /// </summary>
        private System.Collections.ObjectModel.Collection<object> SendMessageOnUiThread(Message message)
        {
            System.Collections.ObjectModel.Collection<object> cResult = null;
            ClientControl.Instance.CallOnUiThread(() =>
            {
                cResult = EnvironmentManager.Instance.SendMessage(message);
            });
            return cResult;
        }

        // returns FQID of the first Kind element of a List<Item>
        private FQID GetFirstOfKind(List<Item> items, Guid kind)
        {
            if (items != null)
            {
                foreach (Item item in items)
                {
                    if (item.FQID.Kind == kind)
                        return item.FQID;
                }
            }
            return null;
        }
    }
}
