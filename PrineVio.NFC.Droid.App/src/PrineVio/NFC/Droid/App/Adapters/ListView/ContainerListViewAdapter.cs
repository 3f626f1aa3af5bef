using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using PrineVio.NFC.Droid.App;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Retail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PrineVio.NFC.Droid.App.Adapters.ListView
{
    /// <summary>
    /// Shows one row per container with a lamp icon for the lock state tied to the current command;
    /// rows are not removed or refreshed from outside after construction.
    /// </summary>
    public class ContainerListViewAdapter : BaseAdapter
    {
        //Template Pattern: Abstract classes defines methods invoked in concrete methods
        #region Private Fields
        private  Activity context;
        private ObservableCollection<Container> containers;
        private Command command;
        #endregion

        #region Constructor
        public ContainerListViewAdapter(Activity activity, List<Container> containers, Command command)
        {
          
            //Set the observable collection with the containers list
            this.containers = new ObservableCollection<Container>();
            // A null list gives an empty adapter, so Count returns 0 and the list shows no rows.
            if (containers != null)
            {
                // The containers are copied into a new collection, so later changes to the
                // caller's list do not reach the adapter.
                containers.ForEach(AddContainer);
            }

            //Set the ListView context
            this.context = activity;
            this.command = command;
        }
        #endregion

        #region Override Inherited Methods
        public override int Count
        {
            get
            {
                //Check if containers is not null, return 0 if it contains null
                return containers?.Count ?? 0;
            }
        }

        /// <summary>
        /// No Java object is exposed per row, so callers must read containers by position rather
        /// than through GetItem.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {

            // The lock id is used as the row id only when it is set; a non-numeric id makes
            // long.Parse throw a FormatException, and an id beyond the long range throws an
            // OverflowException.
            if (!string.IsNullOrEmpty(containers[position].SecurityLock.Id))
            {
               return long.Parse(containers[position].SecurityLock.Id); 
            }

            // Every container without a lock id shares this value, so row ids are unique only
            // among containers that have one.
            return long.MinValue;
        }

        /// <summary>
        /// If convert view is null, find the "container_listview_layout"
        /// and inflate it and set the convertView as the root layout.
        /// Return the root view (convertView) object.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as is, so both the text and the image must be set again on
            // every call.
            var itemView = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.container_listview_layout, parent, attachToRoot: false);

            var slIdView = itemView.FindViewById<TextView>(Resource.Id.slIdView);
            var slStateView = itemView.FindViewById<ImageView>(Resource.Id.slStateView);
            // The lock id is preferred over the container id; for example, a lock id of "42" wins
            // over any container id.
            var realId = string.IsNullOrEmpty(containers[position].SecurityLock.Id) ? containers[position].Id : containers[position].SecurityLock.Id;
            // The name wins over both ids whenever it is not empty.
            slIdView.Text = !string.IsNullOrEmpty(containers[position].Name) ? containers[position].Name:realId;

            var drawable = GetThumbnailImage(position);
            slStateView.SetImageDrawable(drawable);
            // This runs on every row render, so it requests another full relayout of the list each
            // time a row is drawn.
            NotifyDataSetChanged();
            //Return an ItemView for the ListView
            return itemView;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the lock flag that belongs to the current step: Prepared, Ready or Returned. The
        /// return-and-validate step reads the same Returned flag as plain return.
        /// </summary>
        private Drawable GetThumbnailImage(int position)
        {
            bool isStateSelected = false;
            switch (command)
            {
                case Command.PrepareShipment:
                    isStateSelected = containers[position].SecurityLock.Prepared;
                    break;
                case Command.ReadyForShipping:
                    isStateSelected = containers[position].SecurityLock.Ready;
                    break;
                case Command.ReturnShipment:
                    isStateSelected = containers[position].SecurityLock.Returned;
                    break;
                case Command.ContainerReturned:
                    isStateSelected = containers[position].SecurityLock.Returned;
                    break;
                // An unknown command leaves the flag false, so the lamp shows off.
                default:
                    break;
            }

            // A set flag shows the lit lamp and an unset flag shows the dark lamp.
            return context.GetDrawable(isStateSelected ? Resource.Drawable.redLedOn : Resource.Drawable.redLedOff);

        }

        /// <summary>
        /// Override the NotifyDataSetChanged method
        /// call the base NotifyDataSetChanged.
        /// This is used to update the container list on
        /// the Retail page
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Add container
        /// </summary>
        /// <param name="container"></param>
        private void AddContainer(Container container)
        {
            this.containers.Add(container);
        }
        #endregion

    }

    /// <summary>
    /// Class to hold the textual and visual
    /// elements of an item on the listview
    /// </summary>
    public class ViewHolder : Java.Lang.Object
    {
        private TextView slIdView;
        private TextView slStateView;

        #region Getters & Setters
        public TextView SLIdView { get => slIdView; set => slIdView = value; }
        public TextView SLStateView { get => slStateView; set => slStateView = value; }
        #endregion
    }
}
