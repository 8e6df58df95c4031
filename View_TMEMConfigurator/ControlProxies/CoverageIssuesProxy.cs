/*
 * Keeps one CoverageIssueProxy per issue id and turns left mouse clicks on them into requests.
 * AddIssue and DelIssue keep the Issues dictionary and the inherited drawables list in step,
 * initializing or deinitializing each proxy's Direct3D objects and invalidating the control so it
 * repaints. Clicks are hit-tested against every issue proxy; a single click requests Select and a
 * double click requests Reset for the hit id, passed through RequestExecute as a Data object.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.DX3D;
using System.Windows;
using System;
using System.Collections.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SEC = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class CoverageIssuesProxy : BaseProxy
    {
        #region Private Properties

        private int Selected { get; set; }
        /// <summary>
        /// Maps each issue id to its proxy; every proxy in this dictionary is also in drawables.
        /// </summary>
        private Dictionary<int, CoverageIssueProxy> Issues = new Dictionary<int, CoverageIssueProxy>();
        private int _selected = -1;
        #endregion

        #region Constructors
        public CoverageIssuesProxy(MDXTMEMControl master) : base(master) { }

        #endregion

        #region Public Functions
        /// <summary>
        /// Ids already present are ignored, so adding an issue twice keeps the first proxy and its
        /// data.
        /// </summary>
        public void AddIssue(int id, MountingIssuesItemSource issue)
        {
            if (Issues.ContainsKey(id))
            {
                return;
            }

            Issues[id] = new CoverageIssueProxy(TMEMControl, id, issue);
            Issues[id].Update(TMEMControl);
            Issues[id].initDX3D(TMEMControl);
            drawables.Add(Issues[id]);
            TMEMControl.Invalidate();
        }

        public void DelIssue(int id)
        {
            if (!Issues.ContainsKey(id))
            {
                return;
            }

            Issues[id].deInitDX3D(TMEMControl);
            drawables.Remove(Issues[id]);
            Issues.Remove(id);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Clears the flag on the previously selected proxy and stores the new id. If that id
        /// exists, its proxy is moved to the end of drawables and flagged. Negative or unknown ids
        /// are stored but leave no proxy flagged.
        /// </summary>
        public int SelectedIssue{
            get{
                return _selected;
            }

            set{
                if (0 <= _selected && Issues.ContainsKey(_selected))
                {
                    Issues[_selected].IsSelected = false;
                }

                _selected = value;

                if(0 <= _selected && Issues.ContainsKey(_selected)){
                    drawables.Remove(Issues[_selected]);
                    drawables.Add(Issues[_selected]);
                    Issues[_selected].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Deinitializes this proxy's Direct3D state before dropping all issue proxies; _selected
        /// keeps its value.
        /// </summary>
        public void Reset()
        {
            deInitDX3D(TMEMControl);
            Issues.Clear();
            drawables.Clear();
            TMEMControl.Invalidate();
        }
        #endregion

        #region Protected Functions
        protected override void UpdateControls()
        {
            foreach (CoverageIssueProxy proxy in Issues.Values)
            {
                proxy.Update(TMEMControl);
            }
        }
        #endregion

        #region Control Functions
        /// <summary>
        /// Returns the ID of the first proxy hit, in dictionary enumeration order, or NoHit when no
        /// proxy is hit.
        /// </summary>
        public override int getHit(Point p, IDpiScaling dpiScaling)
        {
            foreach (CoverageIssueProxy proxy in Issues.Values)
            {
                if (proxy.getHit(p, dpiScaling) != ControlPoint.NoHit)
                {
                    return proxy.ID;
                }
            }

            return ControlPoint.NoHit;
        }

        /// <summary>
        /// Buttons other than left go to the base handling; a left click that hits no issue returns
        /// false.
        /// </summary>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            if(e.Button != MouseButtons.Left){
                return base.HandleMouseDown(e);
            }

            Point p = new Point(e.X, e.Y);
            int hit = getHit(p, TMEMControl);

            // Any negative result counts as a miss.
            if (0 > hit)
            {
                return false;
            }

            Data data = new Data(hit, e);
            data.action = Action.Select;

            RequestExecute(data);
            return true;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if(e.Button != MouseButtons.Left){
                return base.HandleMouseDoubleClick(e);
            }

            Point p = new Point(e.X, e.Y);
            int hit = getHit(p, TMEMControl);

            if (0 > hit)
            {
                return false;
            }

            Data data = new Data(hit, e);
            data.action = Action.Reset;

            RequestExecute(data);
            return true;
        }
        #endregion

        #region Types
        /// <summary>
        /// Mouse arguments extended with the hit issue id, the requested action and a reaction that
        /// starts as Idle.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
                key = id;
            }

            public Action action { get; set; }
            public int key { get; set; }
            public Action reaction { get; set; }
        }

        public enum Action
        {
            Select,
            Reset,
            Idle
        }
        #endregion
    }
}
