/*
 * Hands out view ids that stay the same when an activity or fragment is recreated. A fresh
 * instance generates one id per SetViewId call and records it, and OnSaveInstanceState writes the
 * list to the bundle. A restored instance replays the saved ids in order. Views must therefore get
 * their ids in the same order, and no more often, on every creation.
 */
using System.Collections.Generic;
using Android.Views;
using Android.OS;

namespace Brararia.AndroidApp.Bindings
{
    public class ViewManager
    {
        #region singleton

        private readonly string BundleKey;
        public bool RestoredInstance { get; private set; }
        private List<int> viewIds;
        private int idCounter;

        #endregion

        #region init

        public ViewManager(string uniqueInstanceName, Bundle savedInstanceState)
        {
            // The instance name keeps several managers' lists apart inside one bundle.
            this.BundleKey = "view_id_manager_state_" + uniqueInstanceName;

            if (savedInstanceState == null)
            {
                this.viewIds = new List<int>();
                this.RestoredInstance = false;
            }
            else
            {
                // The bundle must contain the array that OnSaveInstanceState wrote under this key.
                this.viewIds = new List<int>(savedInstanceState.GetIntArray(this.BundleKey));
                this.RestoredInstance = true;
            }
        }

        #endregion

        #region public

        public void OnSaveInstanceState(Bundle savedInstanceState)
        {
            savedInstanceState.PutIntArray(this.BundleKey, this.viewIds.ToArray());
        }

        public View SetViewId(View view)
        {
            if (view.Id != View.NoId)
                throw new System.Exception("ViewId already set");

            if (!this.RestoredInstance)
            {
                this.viewIds.Add(View.GenerateViewId());
            }

            // Example: a first run gives three views ids a, b and c. After restore, the same three
            // calls get a, b and c again, and a fourth call runs past the saved list and throws.
            view.Id = this.viewIds[this.idCounter];
            this.idCounter++;
            return view;
        }

        /// <summary>
        /// Width and height default to -2, Android's WrapContent.
        /// </summary>
        public T AddView<T>(T view, ViewGroup container, int width = -2, int height = -2) where T : View
        {
            this.SetViewId(view);
            container.AddView(view, width, height);
            return view;
        }

        public T AddView<T>(T view, ViewGroup container, ViewGroup.LayoutParams layoutParams) where T : View
        {
            this.SetViewId(view);
            container.AddView(view, layoutParams);
            return view;
        }

        public T AddLayout<T>(T layout, ViewGroup viewGroup, ViewGroup.LayoutParams layoutParams)
            where T : View
        {
            this.SetViewId(layout);
            viewGroup.AddView(layout, layoutParams);
            return layout;
        }

        #endregion
    }
}
