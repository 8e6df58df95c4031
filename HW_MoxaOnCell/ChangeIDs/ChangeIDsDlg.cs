/*
 * Lets the user review each client's current sensor ID, choose a new one and send the change over
 * CAN in the background. The caller passes the shared client list. A one-second timer redraws the
 * grid from that list, and grid edits write DoChangeUMRRID and NewUMRRID straight back into the
 * clients. The change button starts a BackgroundWorker that keeps queuing one message per marked
 * client until it is cancelled or no client qualifies. The grid refresh and the unique-ID search
 * lock the list; the worker reads a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.Modules.HW.MoxaOnCell.Properties;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using System.ComponentModel;
using System.Threading;
using System.Drawing;


namespace SmartFrame.Modules.HW.MoxaOnCell.ChangeIDs
{
    [Obsolete]
    public partial class ChangeIDsDlg : Form
    {
        #region members

        /// <summary>
        /// Supplied by the caller and also used as the lock object; after each UpdateGrid, grid row
        /// i shows element i.
        /// </summary>
        private List<MoxaClient> clientList;
        private BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// This is a WinForms timer, so Tick runs on the UI thread and can touch the grid directly.
        /// </summary>
        private System.Windows.Forms.Timer updateGridTimer = new System.Windows.Forms.Timer();

        #endregion members

        #region constructors

        public ChangeIDsDlg(List<MoxaClient> clientList)
        {
            InitializeComponent();
            this.clientList = clientList;

            updateGridTimer.Interval = 1000;
            updateGridTimer.Start();
            updateGridTimer.Tick += new EventHandler(updateGridTimer_Tick);
            bgw.WorkerSupportsCancellation = true;
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
        }

        #endregion constructors

        #region overrides

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Modal)
            {
                // Setting TopMost and then clearing it brings a modal dialog to the front without
                // keeping it above other windows.
                TopMost = true;
                TopMost = false;
            }
        }

        #endregion overrides

        #region methods

        private void updateGridTimer_Tick(object sender, EventArgs e)
        {
            UpdateGrid();
        }

        private void ChangeIDsDlg_Load(object sender, EventArgs e)
        {
            UpdateGrid();
            updateGridTimer.Start();
            LocalizeControl();
        }

        private void LocalizeControl()
        {
            this.Text = Resources.titleChangeIDsDlg;
            HelperMethods.Instance.LocalizeControl(this);
        }

        private void UpdateGrid()
        {
            grid.SuspendLayout();
            // The handler is detached while cells are filled, because writing column 3 would
            // otherwise recompute DoChangeUMRRID from the grid's own echo; it is reattached at the
            // end.
            grid.CellValueChanged -= grid_CellValueChanged;
            try
            {
                lock (clientList)
                {
                    // Rows are recreated only when the count changes; otherwise the existing rows
                    // are overwritten in place.
                    if (clientList.Count != grid.RowCount)
                    {
                        grid.Rows.Clear();
                        grid.Rows.Add(clientList.Count);
                    }
                    int i = 0;
                    foreach (MoxaClient client in clientList)
                    {
                        // Columns are 0 change flag, 1 connection, 2 current ID, 3 new ID and 4
                        // status; cells 0 and 3 also keep the client in Tag.
                        grid[0, i].Tag = client;
                        grid[0, i].Value = client.DoChangeUMRRID;
                        grid[1, i].Value = client.ConnectionString;
                        grid[2, i].Value = client.UMRRID;
                        grid[3, i].Tag = client;
                        grid[3, i].Value = client.NewUMRRID;

                        // set current state
                        if (client.ConnectionState == MoxaClientConnectionStates.Connected)
                        {
                            if (client.IsInSmartcore)
                            {
                                grid[4, i].Value = "in smartcore";
                                grid[4, i].Style.BackColor = Color.Orange;
                            }
                            else
                            {
                                grid[4, i].Value = "running";
                                grid[4, i].Style.BackColor = Color.YellowGreen;
                            }
                        }
                        else
                        {
                            grid[4, i].Value = "not connected";
                            grid[4, i].Style.BackColor = Color.Red;
                        }

                        i++;
                    }
                }
            }
            catch { }
            EnableChangeIDsButton();
            grid.CellValueChanged += grid_CellValueChanged;
            grid.ResumeLayout();
        }

        private void EnableChangeIDsButton()
        {
            // Enabled when some marked client has a new ID different from its current one, or when
            // any client is in smartcore whatever its flag.
            btnChangeIds.Enabled = clientList.Any(a => (a.DoChangeUMRRID == true && a.UMRRID != a.NewUMRRID) || a.IsInSmartcore);
        }

        private void ChangeIDsDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            updateGridTimer.Stop();
        }

        private void grid_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (grid.CurrentCell is DataGridViewCheckBoxCell)
            {
                // Commits the checkbox edit so the cell Value already holds the new state when it
                // is read below.
                grid.EndEdit();
                bool doEdit;
                // The bounds check skips the header row (-1) and any row with no matching client.
                if (e.RowIndex >= 0 && e.RowIndex < clientList.Count && bool.TryParse(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString(), out doEdit))
                {
                    clientList[e.RowIndex].DoChangeUMRRID = doEdit;
                    EnableChangeIDsButton();
                }
            }
        }

        private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            int newUmrrID;
            if (e.ColumnIndex == 3 && e.RowIndex >= 0 && e.RowIndex < clientList.Count && int.TryParse(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString(), out newUmrrID))
            {
                // Umrr ID has been changed
                clientList[e.RowIndex].NewUMRRID = newUmrrID;
                // The flag follows the edit: with current ID 5, entering 7 sets it true, and
                // entering 5 again clears it.
                clientList[e.RowIndex].DoChangeUMRRID = !(clientList[e.RowIndex].NewUMRRID == clientList[e.RowIndex].UMRRID);
                // Writing column 0 raises CellValueChanged again, but that call does nothing
                // because only column 3 is handled.
                grid[0, e.RowIndex].Value = clientList[e.RowIndex].DoChangeUMRRID;
                EnableChangeIDsButton();
            }
        }

        #endregion methods

        private void btnDone_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// One button has three outcomes: start the worker, request cancellation while it runs, or
        /// restore the controls directly.
        /// </summary>
        private void btnChangeIds_Click(object sender, EventArgs e)
        {
            if (!bgw.IsBusy && btnChangeIds.Text == Resources.btnChangeIds)
            {
                btnFindUniqueIDs.Enabled = false;
                grid.Enabled = false;
                btnDone.Enabled = false;
                btnChangeIds.Text = SmartFrame.App.Properties.Resources.Cancel;
                bgw.RunWorkerAsync();
            }
            else if (bgw.IsBusy)
            {
                // This only sets CancellationPending, which the loop checks once per pass, so
                // stopping can take up to one 200 ms pause.
                bgw.CancelAsync();
            }
            else
            {
                // When the worker is not busy but the button still shows Cancel, the completion
                // handler is called directly to re-enable the controls and restore the label.
                bgw_RunWorkerCompleted(sender, new RunWorkerCompletedEventArgs(null, null, true));
            }
        }

        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnFindUniqueIDs.Enabled = true;
            grid.Enabled = true;
            btnDone.Enabled = true;
            btnChangeIds.Text = Resources.btnChangeIds;
        }

        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            CANData OutgoingMsg = new CANData();
            OutgoingMsg.Ident = 0x3F2;
            while (!bgw.CancellationPending)
            {
                bool anyChunk = false;
                // Iterates a snapshot taken with ToList instead of the live list.
                foreach (MoxaClient client in clientList.ToList())
                {
                    // Both IDs must lie in 0..253, so the byte casts below keep their values.
                    if (client.DoChangeUMRRID && client.UMRRID >= 0 && client.UMRRID <= 253 && client.NewUMRRID >= 0 && client.NewUMRRID <= 253)
                    {
                        Array.Clear(OutgoingMsg.Data, 0, OutgoingMsg.Data.Length);
                        OutgoingMsg.Data[0] = (byte)client.UMRRID;
                        client.RemoveSendBufferDuplicates();
                        // Byte 0 holds the current ID and byte 3 a command value. Different IDs
                        // without smartcore give 6. Different IDs in smartcore give 10, with the
                        // new ID in byte 1. Equal IDs in smartcore give 5. Equal IDs otherwise
                        // leave byte 3 at 0.
                        if (client.UMRRID != client.NewUMRRID)
                        {
                            if (!client.IsInSmartcore)
                            {
                                OutgoingMsg.Data[3] = 6;
                            }
                            else
                            {
                                OutgoingMsg.Data[3] = 10;
                                OutgoingMsg.Data[1] = (byte)client.NewUMRRID;
                            }
                        }
                        else
                        {
                            if (client.IsInSmartcore)
                            {
                                OutgoingMsg.Data[3] = 5;
                            }
                        }

                        // A clone is queued because OutgoingMsg is reused and cleared for the next
                        // client.
                        client.AddCANMessageToSendBuffer(OutgoingMsg.Clone() as CANData);
                        anyChunk = true;
                    }
                }
                // When no client qualifies, the worker ends and RunWorkerCompleted restores the
                // controls.
                if (!anyChunk) break;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The first client for each current ID keeps that ID unchanged. Every later duplicate is
        /// marked for change and gets an unused new ID.
        /// </summary>
        private void btnFindUniqueIDs_Click(object sender, EventArgs e)
        {
            List<MoxaClient> doneList = new List<MoxaClient>();
            lock (clientList)
            {
                foreach (MoxaClient client in clientList)
                {
                    if (!doneList.Any(a => a.UMRRID == client.UMRRID))
                    {
                        client.DoChangeUMRRID = false;
                        client.NewUMRRID = client.UMRRID;
                        doneList.Add(client);
                    }
                }
                foreach (MoxaClient client in clientList)
                {
                    if (!doneList.Contains(client))
                    {
                        int newId = 0;
                        // A new ID that is already unused is kept. Otherwise the client tries 0,
                        // 1, 2 and so on. For example, with IDs 3, 3, 0, where the second client's
                        // new ID is 3: 3 is taken by the first client and 0 by the third, so it
                        // gets 1.
                        while (doneList.Any(a => a.NewUMRRID == client.NewUMRRID))
                        {
                            client.NewUMRRID = newId++;
                        }
                        client.DoChangeUMRRID = true;
                        doneList.Add(client);
                    }
                }
            }
            UpdateGrid();
        }
    }
}
