/*
 * Schedules local notifications through the LocalNotifications plugin under fixed integer ids, so
 * a later call can replace or cancel each one. Notification sets three general reminders at 7, 14
 * and 28 days under ids 100, 110 and 120. It picks the card or no-card texts by whether a card
 * list is given. CardReminder keeps up to four reminders per card in step with that card's
 * reminder settings.
 */
using Plugin.LocalNotifications;
using System;
using System.Collections.Generic;
using giftcardbal.Model;
using giftcardbal.Resource;
using velrelor.lib.mob.Controller;

namespace giftcardbal.Controller
{
    public static class NotificationController
    {
        /// <summary>
        /// 不使用显示设置，强迫提醒
        /// </summary>
        public static void Notification(string cardList)
        {
            try
            {
                // A non-blank list selects the card texts, with the list formatted into each body;
                // a blank or null list selects the no-card texts.
                if (string.IsNullOrWhiteSpace(cardList) == false)
                {
                    //下面3个通知，1，2，4个星期后的通知
                    var date = DateTime.Now.AddDays(7);
                    // Cancelling each id before showing it again replaces a reminder left from an
                    // earlier call, so repeated calls leave one of each.
                    CrossLocalNotifications.Current.Cancel(100);
                    CrossLocalNotifications.Current.Show(Notification_GetTitle(AppResources.Notification_ReminderCard1_Title),
                    string.Format(Notification_GetDescription(AppResources.Notification_ReminderCard1_Body), cardList), 100, date);

                    CrossLocalNotifications.Current.Cancel(110);
                    CrossLocalNotifications.Current.Show(Notification_GetTitle(AppResources.Notification_ReminderCard2_Title),
                        string.Format(Notification_GetDescription(AppResources.Notification_ReminderCard2_Body), cardList), 110, DateTime.Now.AddDays(14));

                    CrossLocalNotifications.Current.Cancel(120);
                    CrossLocalNotifications.Current.Show(Notification_GetTitle(AppResources.Notification_ReminderCard3_Title),
                        string.Format(Notification_GetDescription(AppResources.Notification_ReminderCard3_Body), cardList), 120, DateTime.Now.AddDays(28));

                }
                else
                {
                    //下面3个通知，1，2，4个星期后的通知
                    var date = DateTime.Now.AddDays(7);
                    CrossLocalNotifications.Current.Cancel(100);
                    CrossLocalNotifications.Current.Show(Notification_GetTitle(AppResources.Notification_ReminderNoCard1_Title),
                    string.Format(Notification_GetDescription(AppResources.Notification_ReminderNoCard1_Body), cardList), 100, date);

                    CrossLocalNotifications.Current.Cancel(110);
                    CrossLocalNotifications.Current.Show(Notification_GetTitle(AppResources.Notification_ReminderNoCard2_Title),
                        string.Format(Notification_GetDescription(AppResources.Notification_ReminderNoCard2_Body), cardList), 110, DateTime.Now.AddDays(14));

                    CrossLocalNotifications.Current.Cancel(120);
                    CrossLocalNotifications.Current.Show(Notification_GetTitle(AppResources.Notification_ReminderNoCard3_Title),
                        string.Format(Notification_GetDescription(AppResources.Notification_ReminderNoCard3_Body), cardList), 120, DateTime.Now.AddDays(28));
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> messageAttributes = new Dictionary<string, string>();
                // Failures are reported with an empty attribute set and are not rethrown.
                ExceptionController.AzureCrash(ex, messageAttributes);
            }
        }

        static string Notification_GetTitle(string title)
        {
            // A resource value of exactly "-" is replaced by the first card reminder's title, and
            // the description helper does the same for bodies. Any other text passes through,
            // empty included.
            if (title == "-")
            {
                return AppResources.Notification_ReminderCard1_Title;
            }
            return title;
        }
        static string Notification_GetDescription(string desc)
        {
            if (desc == "-")
            {
                return AppResources.Notification_ReminderCard1_Body;
            }
            return desc;
        }

        public static void CardReminder(GiftCard card)
        {
            // Each card uses ids from GiftCardId*10+5 to *10+8. Card 12, for example, uses 125 to
            // 128. They never end in 0, as the general reminders' 100, 110 and 120 do.
            int reminderId = card.GiftCardId * 10 + 5;
            if (card.ReminderActive)
            {
                var title = AppResources.Notification_ReminderGiftCardTitle;
                var desc = string.Format(AppResources.Notification_ReminderGiftCard, card.GiftCardTypeName);
                // A fixed date still in the future is scheduled on the base id. One already past
                // cancels that id instead.
                if (DateTime.Now < card.ReminderFixedDate)
                {
                    var date = card.ReminderFixedDate;
                    CrossLocalNotifications.Current.Show(title, desc, reminderId, date);
                }
                else
                {
                    CrossLocalNotifications.Current.Cancel(reminderId);
                }

                // Repeats count from now, not from the fixed date. With ReminderFrequencyWeek 2
                // they fall 14, 28 and 42 days ahead on ids reminderId+1 to +3. Zero or a negative
                // value cancels those three.
                if (card.ReminderFrequencyWeek > 0)
                {
                    //下面3个通知，1，2，3个周期后的通知
                    var date = DateTime.Now;
                    var date1 = date.AddDays(card.ReminderFrequencyWeek * 7);
                    var date2 = date.AddDays(card.ReminderFrequencyWeek * 7 * 2);
                    var date3 = date.AddDays(card.ReminderFrequencyWeek * 7 * 3);

                    CrossLocalNotifications.Current.Show(title, desc, reminderId + 1, date1);
                    CrossLocalNotifications.Current.Show(title, desc, reminderId + 2, date2);
                    CrossLocalNotifications.Current.Show(title, desc, reminderId + 3, date3);
                }
                else
                {
                    CrossLocalNotifications.Current.Cancel(reminderId + 1);
                    CrossLocalNotifications.Current.Cancel(reminderId + 2);
                    CrossLocalNotifications.Current.Cancel(reminderId + 3);
                }
                // Returning here means the cancel-all block below runs only for inactive
                // reminders.
                return;
            }

            // An inactive reminder clears all four of this card's ids, including any fixed-date
            // one.
            CrossLocalNotifications.Current.Cancel(reminderId);
            CrossLocalNotifications.Current.Cancel(reminderId + 1);
            CrossLocalNotifications.Current.Cancel(reminderId + 2);
            CrossLocalNotifications.Current.Cancel(reminderId + 3);
        }
    }
}
