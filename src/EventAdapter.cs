/*
 * Feeds a list view with MobileEvents rows from a list passed in by the caller. GetView inflates
 * or reuses an item_event row, shades it by position and fills six text fields. Add appends an
 * event and refreshes the view. Row ids come from each event's Id, and callers read typed rows
 * through GetEvent.
 */
using Android.App;
using Android.Widget;
using System.Collections.Generic;
using Android.Views;
using Android.Graphics;
using System;
using beldato;
using beldato.Objects;

namespace Beldato
{
    class EventAdapter : BaseAdapter
    {

        Activity activity;
        /// <summary>
        /// Held by reference, so changes the caller makes to its list show here; the Events setter
        /// swaps the list without refreshing the view.
        /// </summary>
        List<beldato.Objects.MobileEvents> metalEventList;


        //properties
        public List<beldato.Objects.MobileEvents> Events
        {
            get { return metalEventList; }
            set { metalEventList = value; }
        }
        // constructor
        public EventAdapter(Activity context, List<beldato.Objects.MobileEvents> eventList) 
        {
            activity = context;
            metalEventList = eventList; 
        }
        // overridables som måste finnas
        public override int Count
        {
            get { return metalEventList.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public MobileEvents GetEvent(int position)
        {
            // An out-of-range position throws instead of returning null.
            return metalEventList[position];

        }

        public override long GetItemId(int position)
        {
            return metalEventList[position].Id;
        }

        public void Add(MobileEvents meDTO)
        {
            metalEventList.Add(meDTO);
            // Tells the list view to read Count again and redraw the rows through GetView.
            NotifyDataSetChanged();
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A reused row still holds the previous row's values, so the background and every text
            // field are set again below.
            var view = convertView ?? this.activity.LayoutInflater.Inflate(
                Resource.Layout.item_event, parent, false);

            // Even positions (0, 2, …) get grey and odd ones white, giving alternating stripes.
            if (position % 2 == 0)
            {
                view.SetBackgroundColor(Color.ParseColor("#E0E0E0"));
            }
            else
            {
                view.SetBackgroundColor(Color.White);
            }

            var eventDescription = view.FindViewById<TextView>(Resource.Id.eventDescription);
            var eventDate = view.FindViewById<TextView>(Resource.Id.eventDateText);
            var eventDay = view.FindViewById<TextView>(Resource.Id.eventDay);
            var eventPlaceText = view.FindViewById<TextView>(Resource.Id.eventPlaceText);
            var eventPriceText = view.FindViewById<TextView>(Resource.Id.eventPriceText);
            var eventStatus = view.FindViewById<TextView>(Resource.Id.eventStatus);
            var metalEvent = metalEventList[position];
            if (metalEvent != null)
            {
                eventDescription.Text = metalEvent.Description;
                // The helper's hour offset is added to the event time, and the result is shown as
                // day-month-year with a 24-hour clock.
                eventDate.Text = (metalEvent.DateTime.DateTime.AddHours(beldato.Helpers.FromUtcToLocalHours.ReturnCentralEuropeLocalHours(metalEvent.DateTime))).ToString("dd-MM-yyyy HH:mm:ss");
                eventDay.Text = "(" + beldato.Helpers.DayNameFromDateTime.GetDayNameFromDateTime(metalEvent.DateTime.DateTime.AddHours(beldato.Helpers.FromUtcToLocalHours.ReturnCentralEuropeLocalHours(metalEvent.DateTime))) + ")";
                eventPlaceText.Text = metalEvent.Place;
                eventPriceText.Text = metalEvent.Price;
                // An empty status shows nothing; otherwise it is wrapped, e.g. "Cancelled" becomes
                // "(Cancelled)", and a null status becomes "()".
                eventStatus.Text = metalEvent.EventStatus == ""? "" : "(" + metalEvent.EventStatus + ")";
            }
            return view;
        }
    }
}
