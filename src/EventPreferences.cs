/*
 * Caches the event list as JSON in a private shared-preferences file. Each read drops events more
 * than two days old and clears stale status text. The trimmed list is then written back, so the
 * stored copy shrinks as it is read.
 */
using Android.App;
using Android.Content;
using Android.OS;
using beldato.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace beldato
{
    class EventPreferences
    {
        private static readonly string EVENTLIST = "Eventlist";
        private static readonly string FILENAME = "CachedEventList";
        /// <summary>
        /// Both are created in the constructor. Editor is reused for every write, and Apply saves
        /// in the background.
        /// </summary>
        ISharedPreferences Prefs;
        ISharedPreferencesEditor Editor;

        public EventPreferences()
        {
            Prefs = Application.Context.GetSharedPreferences(FILENAME, FileCreationMode.Private);
            Editor = Prefs.Edit();
        }

        string EventListJSON
        {
            get
            {
                // Null when nothing has been stored yet.
                return Prefs.GetString(EVENTLIST, null);
            }
            set
            {
                Editor.PutString(EVENTLIST, value);
                Editor.Apply();
            }
        }

        public List<MobileEventsDTO> Eventlist
        {
            get
            {
                // Any failure while reading or cleaning, such as missing or malformed JSON,
                // returns null instead of throwing, so callers must handle null.
                try
                {                    
                    List<MobileEventsDTO> meDTOList = JsonConvert.DeserializeObject<List<MobileEventsDTO>>(EventListJSON);
                    meDTOList = CleanStatus(RemoveOldEvents(meDTOList));
                    EventListJSON = JsonConvert.SerializeObject(meDTOList);
                    return meDTOList;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                EventListJSON = JsonConvert.SerializeObject(value);
            }
        }

        private List<MobileEventsDTO> RemoveOldEvents(List<MobileEventsDTO> meDTOList)
        {
           // The cutoff is two days before now: an event three days old is removed and one a day
           // old is kept. When nothing is that old, the same list is returned unchanged.
           int count = meDTOList.Where(w => w.DateTime < DateTime.Now.AddDays(-2)).Count();
           if (count > 0)
           {
              meDTOList = meDTOList.Where(w => w.DateTime >= DateTime.Now.AddDays(-2)).ToList();
           }
           return meDTOList;
        }

        private List<MobileEventsDTO> CleanStatus(List<MobileEventsDTO> meDTOList)
        {
            foreach (MobileEventsDTO meDTO in meDTOList)
            {
                // Only events with an insertion time and a non-empty status are checked, and they
                // are changed in place.
                if (meDTO.DateTimeEventInserted != null && meDTO.EventStatus != "")
                {
                    // Status is cleared once 20 days have passed since insertion. An event
                    // inserted 25 days ago loses its status unless that status contains "Udsolgt"
                    // or "Aflyst", which are kept.
                    DateTime dateTimeEventAdded = meDTO.DateTimeEventInserted.Value.DateTime.AddDays(20);
                    if (meDTO.DateTimeEventInserted != null &&  dateTimeEventAdded <= DateTime.Now)
                    {
                        if (!meDTO.EventStatus.Contains("Udsolgt") && !meDTO.EventStatus.Contains("Aflyst"))
                        {
                            meDTO.EventStatus = string.Empty;
                        }
                    }
                }
            }
            return meDTOList;
        }

        public void Clear()
        {
            // Removes every key in this file, including the cached list.
            Editor.Clear();
            Editor.Apply();
        }
    }
}
