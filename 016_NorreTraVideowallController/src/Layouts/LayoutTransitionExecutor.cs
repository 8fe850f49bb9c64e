/*
 * Keeps the transitions stored with each video wall layout in step with the transition objects on
 * the wall. Each public call looks up the layout through the video shell and checks the shell's
 * current state; starting or creating on the wall only happens for the layout that is currently
 * applied, while edits to other layouts are just saved to disk. On the wall a transition is
 * created, then given parameters, then started, and it is stopped before it is released. A
 * TransitionInfo's TransitionID links the stored entry to the wall object, with 0 meaning none
 * exists yet, and every layout change is written back to its ".Layout" file. A single shared
 * instance also listens for the wall's transition-finished event and removes entries marked
 * AutoDelete.
 */
using NorreTra.Common;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace NorreTra.VideowallController.Layouts
{
    /// <summary>
    /// Shared by all callers through GetInstance. The wall and the shell are fixed at construction
    /// and never replaced.
    /// </summary>
    public class LayoutTransitionExecutor
    {
        //shared video wall executor of layouts and transitions
        private readonly IVideoWallAPILib videoWall;
        /// <summary>
        /// Source of layouts and of the current state (applied layout and auto-start flag). The
        /// current state is re-read on every call rather than cached.
        /// </summary>
        private readonly VideoShell videoshell;

        #region Singleton

        /// <summary>
        /// Set once by GetInstance and kept for the life of the process.
        /// </summary>
        private static LayoutTransitionExecutor instance;
        /// <summary>
        /// Only the first call uses its arguments; after that the stored instance is returned and
        /// later videowall/videoshell arguments are ignored.
        /// </summary>
        public static LayoutTransitionExecutor GetInstance(IVideoWallAPILib videowall, VideoShell videoshell)
        {
            if (instance == null)
            {
                instance = new LayoutTransitionExecutor(videowall, videoshell);
            }

            return instance;
        }
        //private constructor
        private LayoutTransitionExecutor(IVideoWallAPILib videowall, VideoShell videoshell)
        {
            //check videowall parameter for null
            if (videowall == null)
            {
                throw new ArgumentNullException("Video wall cannot be null");
            }

            //check videoshell for null
            if (videoshell == null)
            {
                throw new ArgumentNullException("Video shell cannot be null");
            }

            //assign videowall and videoshell
            this.videoWall = videowall;
            // The finished handler is attached once, here, so each wall event reaches the single
            // instance exactly once.
            this.videoshell = videoshell;

            //attach transitionFinished event of videowall
            this.videoWall.TransitionFinishedHdler += new TransitionEventHandler(Videowall_OnTransitionFinished);
        }
        //Private constructor for class
        private LayoutTransitionExecutor() { }

        #endregion

        #region Public Methods

        //Init transitions for one layout
        //It's called when layout is applied
        public NorreTraResult InitLayoutTransitions(string layoutName)
        {
            // Holds the wall's result for the last CreateTransition; the method still reports its
            // own NorreTraResult.
            var result = VideoWallResult.Failed;
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            // Callers treat a null layout from the shell as "not found".
            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            //get current state
            CurrentState state = videoshell.GetCurrentState();

            //check current layout to be the same as layout parameter
            if (String.IsNullOrEmpty(state.Layout) || !layoutName.Equals(state.Layout, StringComparison.InvariantCultureIgnoreCase))
            {
                // A layout that is not the applied one is left alone; its transitions get wall
                // objects later, when it is applied and this method runs again. The name match
                // ignores case, so "Main" matches "MAIN".
                return NorreTraResult.Success;
            }

            //get All transitions
            List<TransitionInfo> allTransition = GetAllTransitionsInfo();

            //loop through layout transitions and init them
            foreach (TransitionInfo transitionInfo in layoutInfo.Transitions)
            {
                // 0 is the "no wall object" marker, so a returned ID of 0 counts as failure just
                // like a non-Success result.
                uint transitionID = 0;
                result = this.videoWall.CreateTransition(out transitionID);

                if (result != VideoWallResult.Success || transitionID == 0)
                {
                    // Transitions handled earlier in the loop keep their new IDs and parameters;
                    // this early return does not undo them.
                    return NorreTraResult.Failed;
                }

                transitionInfo.TransitionID = transitionID;
                // The list of every layout's transitions is gathered once, before the loop, and
                // passed with each call.
                this.videoWall.TransitionSetParameters(transitionInfo, allTransition);
            }

            // Starting is governed by the shell's auto-start flag; StartTransitions re-reads the
            // layout and state itself.
            if (state.TransitionAutoStart)
            {
                StartTransitions(layoutName);
            }

            return NorreTraResult.Success;
        }

        //Set Transition
        public NorreTraResult SetTransition(string layoutName, TransitionInfo newTransitionInfo)
        {
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            //get current state
            CurrentState state = videoshell.GetCurrentState();
            // For a layout that is not applied, the new definition is only stored (replacing any
            // entry of the same name) and no wall call is made.
            if (String.IsNullOrEmpty(state.Layout) || !layoutName.Equals(state.Layout, StringComparison.InvariantCultureIgnoreCase))
            {
                AddTransitionInfoToLayout(layoutName, newTransitionInfo);
                return NorreTraResult.Success;
            }

            // Every transition of the layout is stopped, not just the one being set; with
            // auto-start on, all of them are started again at the end.
            StopTransitions(layoutName);

            // Looks up the existing entry by name, ignoring case; the lookup also refreshes its
            // Status from the wall.
            TransitionInfo transitionInfo = GetTransitionInfo(layoutInfo, newTransitionInfo.TransitionName);

            uint transitionID = 0;
            if (transitionInfo == null)
            {
                // A new name gets a new wall object. Its result is not checked; if the ID stays 0,
                // StartTransition creates one when the transition is started.
                this.videoWall.CreateTransition(out transitionID);
            }
            else
            {
                // An existing name keeps its wall object. Its parameters are reset before the new
                // ones are applied.
                transitionID = transitionInfo.TransitionID;
                this.videoWall.TransitionResetParameters(transitionInfo);
            }

            // The caller's object replaces the stored one, and the wall ID is written into the
            // caller's object.
            transitionInfo = newTransitionInfo;
            transitionInfo.TransitionID = transitionID;
            var allTransitions = GetAllTransitionsInfo();
            this.videoWall.TransitionSetParameters(transitionInfo, allTransitions);

            // Saved before the start, so the layout file holds the object whose ID the wall now
            // uses, and a new transition is among those started.
            AddTransitionInfoToLayout(layoutName, transitionInfo);

            if (state.TransitionAutoStart)
            {
                StartTransitions(layoutName);
            }

            return NorreTraResult.Success;
        }

        //Delete transition
        public NorreTraResult DeleteTransitions(string layoutName, string transitionName)
        {
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            // Does not check whether the layout is the applied one; the wall object is released
            // either way.
            TransitionInfo transitionInfo = GetTransitionInfo(layoutInfo, transitionName);

            if(transitionInfo == null)
            {
                // A missing transition also gives LayoutNotFound, the same code as a missing
                // layout.
                return NorreTraResult.LayoutNotFound;
            }

            //Release original transition
            ReleaseTransition(transitionInfo);

            // The entry is removed and the layout saved even if the release on the wall returned
            // Failed.
            layoutInfo.Transitions.Remove(transitionInfo);

            // Layout files are stored as "<DatabaseLocation>/<layout name>.Layout".
            layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutInfo.Name + ".Layout"));

            return NorreTraResult.Success;
        }

        //Clear transitions
        public NorreTraResult ClearTransitions(string layoutName)
        {
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            // Release results are not collected; the list is cleared and saved whatever the wall
            // returns.
            foreach (TransitionInfo transition in layoutInfo.Transitions)
            {
                ReleaseTransition(transition);
            }

            layoutInfo.Transitions.Clear();

            layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutInfo.Name + ".Layout"));

            return NorreTraResult.Success;
        }

        //Get transition info
        public TransitionInfo GetTransition(string layoutName, string transitionName)
        {
            TransitionInfo result = null;
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo != null)
            {
                // Same case-insensitive lookup and status refresh as GetTransitionInfo. Returns
                // null for an unknown layout or name.
                result = layoutInfo.Transitions.Find(t => t.TransitionName.Equals(transitionName, StringComparison.InvariantCultureIgnoreCase));
                if (result != null)
                {
                    UpdateTransitionState(result);
                }
            }

            return result;
        }

        //Get transitions info
        public List<TransitionInfo> GetTransitionsInfo(string layoutName)
        {
            List<TransitionInfo> result;
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo != null)
            {
                // Returns the layout object's own list, not a copy, after refreshing each entry's
                // Status from the wall.
                result = layoutInfo.Transitions;

                foreach (TransitionInfo transition in result)
                {
                    UpdateTransitionState(transition);
                }
            }
            else
            {
                // An unknown layout gives an empty list, not null.
                result = new List<TransitionInfo>();
            }

            return result;
        }

        //GetTransitions names
        public List<string> GetTransitionNames(string layoutName)
        {
            List<string> result = new List<string>();
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo != null)
            {
                // Names only; no wall calls are made, so Status values are not refreshed.
                foreach (TransitionInfo transition in layoutInfo.Transitions)
                {
                    result.Add(transition.TransitionName);
                }
            }

            return result;
        }

        //Suspend auto transition start
        public NorreTraResult SuspendAutoTransitionStart(bool stopCurrent)
        {
            CurrentState state = videoshell.GetCurrentState();
            // The flag is saved to the shell before anything is stopped, so transitions started
            // later are not auto-started.
            state.TransitionAutoStart = false;
            videoshell.SetCurrentState(state);

            if (!String.IsNullOrEmpty(state.Layout))
            {
                // Stopping happens only when asked and when some layout is applied. Its result is
                // not checked, so this method always returns Success.
                if (stopCurrent)
                {
                    StopTransitions(state.Layout);
                }
            }

            return NorreTraResult.Success;
        }

        //Resume auto transition start
        public NorreTraResult ResumeAutoTransitionStart(bool startCurrent)
        {
            CurrentState state = videoshell.GetCurrentState();
            // Saved first, so StartTransitions and later layout applies see auto-start on.
            state.TransitionAutoStart = true;
            videoshell.SetCurrentState(state);

            if (!String.IsNullOrEmpty(state.Layout))
            {
                if (startCurrent)
                {
                    // Individual start failures are not reported; this method always returns
                    // Success.
                    StartTransitions(state.Layout);
                }
            }

            return NorreTraResult.Success;
        }

        //Start transitions of current layout
        //Called from service
        public NorreTraResult StartTransitions(string layoutName)
        {
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            //get current state
            CurrentState state = videoshell.GetCurrentState();

            //check current layout to be the same as layout parameter
            if (String.IsNullOrEmpty(state.Layout) || !layoutName.Equals(state.Layout, StringComparison.InvariantCultureIgnoreCase))
            {
                return NorreTraResult.Success;
            }

            // Each transition's result is ignored, so one failure does not stop the rest and the
            // method still returns Success.
            foreach (TransitionInfo transitionInfo in layoutInfo.Transitions)
            {
                this.StartTransition(transitionInfo);
            }

            return NorreTraResult.Success;
        }


        //Start transition
        public NorreTraResult StartTransition(string layoutName, string transitionName)
        {
            NorreTraResult result = NorreTraResult.Success;
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            //get transitionInfo
            TransitionInfo transitionInfo = GetTransitionInfo(layoutInfo, transitionName);

            // A missing transition also gives LayoutNotFound.
            if (transitionInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            //get current state
            CurrentState state = videoshell.GetCurrentState();

            //check current layout to be the same as layout parameter
            if (String.IsNullOrEmpty(state.Layout) || !layoutName.Equals(state.Layout, StringComparison.InvariantCultureIgnoreCase))
            {
                return NorreTraResult.Success;
            }

            // Starting an already running or paused transition does nothing and returns Success.
            result = this.StartTransition(transitionInfo);

            return result;
        }

        //Stop transitions
        public NorreTraResult StopTransitions(string layoutName)
        {
            bool hasErrors = false;
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            // Does not check the applied layout. Keeps going after a failure: with three
            // transitions where the second fails, all three are tried and Failed is returned.
            foreach (TransitionInfo transitionInfo in layoutInfo.Transitions)
            {
                NorreTraResult result = this.StopTransition(transitionInfo);

                if (result != NorreTraResult.Success)
                {
                    hasErrors = true;
                }
            }

            if (!hasErrors)
            {
                return NorreTraResult.Success;
            }
            else
            {
                return NorreTraResult.Failed;
            }
        }

        //Stop transition
        public NorreTraResult StopTransition(string layoutName, string transitionName)
        {
            NorreTraResult result = NorreTraResult.Success;
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }

            //get transitionInfo
            TransitionInfo transitionInfo = GetTransitionInfo(layoutInfo, transitionName);

            if (transitionInfo == null)
            {
                return NorreTraResult.LayoutNotFound;
            }


            // Unlike StartTransition, this does not require the layout to be the applied one.
            result = this.StopTransition(transitionInfo);

            return result;
        }

        //Release transitions
        public NorreTraResult ReleaseTransitions(string layoutName)
        {
            bool hasErrors = false;
            VideoWallResult result = VideoWallResult.Success;
            //get layoutinfo
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            // A missing layout is not treated as an error: nothing is released and Success is
            // returned.
            if (layoutInfo != null)
            {
                foreach (TransitionInfo transitionInfo in layoutInfo.Transitions)
                {
                    // Entries with ID 0 have no wall object and are skipped.
                    if (transitionInfo.TransitionID != 0)
                    {
                        this.StopTransition(transitionInfo);

                        if(result != VideoWallResult.Success)
                        {
                            hasErrors = true;
                        }

                        // ReleaseTransition sends another stop before releasing.
                        this.ReleaseTransition(transitionInfo);
                        if (result != VideoWallResult.Success)
                        {
                            hasErrors = true;
                        }
                        // Resetting the ID to 0 lets a later InitLayoutTransitions or
                        // StartTransition create a fresh wall object for this entry.
                        transitionInfo.TransitionID = 0;
                    }
                }
                // Saved so that the stored IDs of 0 match the released state on the wall.
                layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutInfo.Name + ".Layout"));
            }

            if (!hasErrors)
            {
                return NorreTraResult.Success;
            }
            else
            {
                return NorreTraResult.Failed;
            }
        }

        #endregion

        #region Private Methods

        //Get layoutInfo
        private LayoutInfo GetLayoutInfo(string layoutName)
        {
            LayoutInfo result = null;
            // The shell fills the out parameter; null is taken to mean the name is unknown.
            this.videoshell.Layout(out result, layoutName);

            return result;
        }

        //Get all transitions info
        private List<TransitionInfo> GetAllTransitionsInfo()
        {
            // Gathers the transitions of every layout into one list and refreshes each entry's
            // Status. That is one wall status query for each entry with a nonzero ID.
            List<TransitionInfo> result = new List<TransitionInfo>();
            List<LayoutInfo> layouts = new List<LayoutInfo>();
            videoshell.Layouts(out layouts);

            foreach (LayoutInfo layoutInfo in layouts)
            {
                result.AddRange(layoutInfo.Transitions);
            }

            foreach (TransitionInfo transitionInfo in result)
            {
                UpdateTransitionState(transitionInfo);
            }

            return result;
        }


        //Get transitionInfo from layout
        private TransitionInfo GetTransitionInfo(LayoutInfo layoutInfo, string transitionName)
        {
            TransitionInfo result = null;

            if (layoutInfo != null)
            {
                // Names are matched ignoring case; if two entries share a name, the first one
                // wins.
                result = layoutInfo.Transitions.Find(t => t.TransitionName.Equals(transitionName, StringComparison.InvariantCultureIgnoreCase));
                if (result != null)
                {
                    UpdateTransitionState(result);
                }
            }

            return result;
        }

        //Start transition
        private NorreTraResult StartTransition(TransitionInfo transitionInfo)
        {
            // Only the public overloads call this, and each checks for null before calling.
            if(transitionInfo == null)
            {
                return NorreTraResult.ParameterError;
            }

            VideoWallResult result = VideoWallResult.Success;

            // Refreshes Status so that the running/paused check below uses the wall's current
            // view.
            UpdateTransitionState(transitionInfo);

            // Starting is idempotent: running or paused transitions are left as they are.
            if (transitionInfo.Status == TransitionStatus.TRANSST_RUNNING || transitionInfo.Status == TransitionStatus.TRANSST_PAUSED)
            {
                return NorreTraResult.Success;
            }

            // A stored entry with no wall object yet is created and configured here, in the same
            // create-then-set order as InitLayoutTransitions.
            if (transitionInfo.TransitionID == 0)
            {
                uint transitionID = 0;
                result = this.videoWall.CreateTransition(out transitionID);

                if (result != VideoWallResult.Success || transitionID == 0)
                {
                    return NorreTraResult.Failed;
                }

                transitionInfo.TransitionID = transitionID;
                this.videoWall.TransitionSetParameters(transitionInfo, GetAllTransitionsInfo());
            }

            // Starting always happens after creation and parameters, using the ID held in the
            // entry.
            result = this.videoWall.StartTransition(transitionInfo.TransitionID);

            if (result != VideoWallResult.Success)
            {
                return NorreTraResult.Failed;
            }


            return NorreTraResult.Success;
        }

        //Stop transition
        private NorreTraResult StopTransition(TransitionInfo transitionInfo)
        {
            VideoWallResult result = VideoWallResult.Success;

            if (transitionInfo != null)
            {
                // Null entries and entries without a wall object count as stopped and return
                // Success.
                if (transitionInfo.TransitionID != 0)
                {
                    result = this.videoWall.StopTransition(transitionInfo.TransitionID);
                }
            }

            if (result != VideoWallResult.Success)
            {
                return NorreTraResult.Failed;
            }

            return NorreTraResult.Success;
        }

        //Release transition
        private NorreTraResult ReleaseTransition(TransitionInfo transitionInfo)
        {
            VideoWallResult result = VideoWallResult.Success;

            if (transitionInfo != null)
            {
                // Only entries with a wall object are released. The ID is not cleared here;
                // callers either remove the entry or set the ID to 0 themselves.
                if (transitionInfo.TransitionID != 0)
                {
                    //Needed because api calls are asynchronous, so need to stop transition first
                    this.videoWall.StopTransition(transitionInfo.TransitionID);

                    // The stop result above is ignored; only the release result decides the return
                    // value.
                    result = this.videoWall.ReleaseTransition(transitionInfo);
                }
            }
            if (result != VideoWallResult.Success)
            {
                return NorreTraResult.Failed;
            }

            return NorreTraResult.Success;
        }

        //Add transition Info to layout
        private void AddTransitionInfoToLayout(string layoutName, TransitionInfo transitionInfo)
        {
            // The layout is fetched again by name, and the entry is stored into that layout object
            // before it is saved.
            LayoutInfo layoutInfo = GetLayoutInfo(layoutName);

            if (layoutInfo == null)
            {
                // An unknown layout is ignored silently and nothing is saved.
                return;
            }

            // Case-insensitive name match: an existing entry is replaced in place and keeps its
            // position; otherwise the entry is appended.
            int existingTransitionIndex = layoutInfo.Transitions.FindIndex(t => t.TransitionName.Equals(transitionInfo.TransitionName, StringComparison.InvariantCultureIgnoreCase));
            if (existingTransitionIndex >= 0)
            {
                layoutInfo.Transitions[existingTransitionIndex] = transitionInfo;
            }
            else
            {
                layoutInfo.Transitions.Add(transitionInfo);
            }

            layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutInfo.Name + ".Layout"));
        }

        //Update transition state
        private void UpdateTransitionState(TransitionInfo transitionInfo)
        {
            // Entries with ID 0 always end up UNKNOWN, since no wall object exists to query.
            TransitionStatus status = TransitionStatus.TRANSST_UNKNOWN;
            if (transitionInfo.TransitionID != 0)
            {
                // The call's return value is not checked; Status takes whatever value the out
                // parameter holds afterwards.
                this.videoWall.TransitionGetStatus(transitionInfo.TransitionID, out status);
            }

            transitionInfo.Status = status;
        }


        //Video wall Transition finished handler
        private void Videowall_OnTransitionFinished(TransitionEventArgs e)
        {
            // Runs on the wall's event; a null argument is ignored.
            if (e == null)
            {
                return;
            }

            List<TransitionInfo> allTransitions = GetAllTransitionsInfo();

            TransitionInfo transitionInfoFinished = allTransitions.Find(t => t.TransitionID == e.TransitionID);

            //Get All layouts
            List<LayoutInfo> layouts = new List<LayoutInfo>();
            this.videoshell.Layouts(out layouts);

            TransitionInfo currentTransitionInfo = null;
            string currentLayoutName = String.Empty;
            bool foundLayout = false;
            // Layouts are searched in the shell's order and the loop stops at the first one
            // holding the ID. For example, if ID 7 is in the second layout, the loop ends after i
            // = 1.
            for (int i = 0; i < layouts.Count && !foundLayout; i++)
            {
                currentTransitionInfo = layouts[i].Transitions.Find(t => t.TransitionID == e.TransitionID);

                if (currentTransitionInfo != null)
                {
                    currentLayoutName = layouts[i].Name;
                    foundLayout = true;
                }
            }

            if (foundLayout && currentTransitionInfo != null)
            {
                // AutoDelete is nullable: null and false both keep the entry after it finishes.
                if (currentTransitionInfo.AutoDelete != null)
                {
                    if (currentTransitionInfo.AutoDelete.Value)
                    {
                        // Deletion goes back through the public path by name: look up, release on
                        // the wall, remove, and save the layout file.
                        DeleteTransitions(currentLayoutName,currentTransitionInfo.TransitionName);
                    }
                }
            }
        }
        #endregion
    }
}
