/*
 * Keeps mobile event records in a Realm database held in one shared field, which InitializeRealm
 * or NewDatabaseInstance must set before any other call. GetAllEvents is the main read path: it
 * loads every stored event, drops those older than two days, clears the status of events inserted
 * twenty or more days ago, sorts by DateTime, and then deletes from storage the events it dropped.
 * The other methods save, find, count, update or remove events directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using beldato.Objects;
using Realms;

namespace beldato.Data
{
    public class RealmObjectStorage
    {
        Realm realm;
        /// <summary>
        /// Failure is reported as false instead of an exception, and the field is then left as it
        /// was.
        /// </summary>
        public bool InitializeRealm()
        {
            try {
                realm = Realm.GetInstance();
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Deletes the database file for the default configuration, then opens a new empty one in
        /// its place.
        /// </summary>
        public void NewDatabaseInstance()
        {
            var config = new RealmConfiguration();
            Realm.DeleteRealm(config);
            realm = Realm.GetInstance(config);
        }

        public void SaveEvent(MobileEventsDTO meDTO)
        {
            realm.Write(() =>
            {
                realm.Add(meDTO);
            });
        }

        public MobileEventsDTO FindById(long id)
        {
            // Looks up by primary key; Realm returns null when no event has that key.
            return realm.Find<MobileEventsDTO>(id);
        }

        public List<MobileEventsDTO> GetAllEvents()
        {
            List<MobileEventsDTO> meDTOList = realm.All<MobileEventsDTO>().ToList();

            meDTOList = RemoveOldEvents(meDTOList);

            meDTOList = CleanStatus(meDTOList);
            meDTOList = meDTOList.OrderBy(o => o.DateTime).ToList();

            // The cleaned data is persisted on this thread, the realm's own, before return.
            InsertNewData(meDTOList);

            return meDTOList;
        }

        private void InsertNewData(List<MobileEventsDTO> list)
        {
            // The stored events that are not in the cleaned list, those dropped as old, are
            // removed; the others are the list's own objects and stay stored.
            realm.Write(() =>
            {
                // The query is copied to a list first, so items are not removed from the
                // collection while it is being enumerated.
                foreach (var item in realm.All<MobileEventsDTO>().ToList().Where(w => !list.Any(a => a.Id == w.Id))) {
                    realm.Remove(item);
                }
            });
        }

        List<MobileEventsDTO> RemoveOldEvents(List<MobileEventsDTO> meDTOList)
        {
            // The hour offset is added to each event's DateTime before comparing it with local
            // time. For example, 10:00 plus an offset of 2 gives 12:00, which is kept only if it
            // is no earlier than now minus 48 hours.
            if(meDTOList.Where(w => w.DateTime.DateTime.AddHours(Helpers.FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)) < DateTime.Now.AddDays(-2)).Count() > 0) {
                meDTOList = meDTOList.Where(w => w.DateTime.DateTime.AddHours(Helpers.FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)) >= DateTime.Now.AddDays(-2)).ToList();
            }
            return meDTOList;
        }

        List<MobileEventsDTO> CleanStatus(List<MobileEventsDTO> meDTOList)
        {
            foreach (var item in meDTOList) {
                // Events with no insertion time, or with an already empty status, are skipped.
                if(item.DateTimeEventInserted.HasValue && item.EventStatus != "")
                {
                    var time20DaysLater = item.DateTimeEventInserted.Value.DateTime.AddHours(Helpers.FromUtcToLocalHours.ReturnCentralEuropeLocalHours(item.DateTimeEventInserted.Value)).AddDays(20);

                    // An event inserted at local noon on day 1 has its status cleared from noon on
                    // day 21, unless the status contains one of the two protected words.
                    if(item.DateTimeEventInserted.HasValue && time20DaysLater <= DateTime.Now && !item.EventStatus.Contains("Udsolgt") && !item.EventStatus.Contains("Aflyst")) {
                        UpdateEventStatus(item);
                    }
                }
            }

            return meDTOList;
        }
        
        public void RemoveAllEvents()
        {
            using (var trans = realm.BeginWrite()) {
                realm.RemoveAll<MobileEventsDTO>();
                trans.Commit();
            }
        }

        public int CountEvents()
        {
            return realm.All<MobileEventsDTO>().Count();
        }

        public void UpdateEventStatus(MobileEventsDTO meDTO, string status = null)
        {
            using (var trans = realm.BeginWrite()) {
                // A null status is stored as an empty string, and the change is made inside a
                // write transaction.
                meDTO.EventStatus = (status == null ? string.Empty : status);
                trans.Commit();
            }
        }

        public void UpdateEventById(MobileEventsDTO meDTO)
        {
            realm.Write(() =>
            {
                // With update set to true, an existing event with the same primary key is
                // overwritten; otherwise the event is inserted.
                realm.Add(meDTO, update: true);
            });
        }
    }
}
