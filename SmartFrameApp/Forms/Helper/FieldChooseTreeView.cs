using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.App.Manager.Helper;

namespace SmartFrame.App.Forms.Helper
{
    /// <summary>
    /// Tree of the field names of the displayed types (one root per type, one level per '.' of
    /// the name) with a check box at each node; the checked leaves are the chosen field names.
    /// </summary>
    public class FieldChooseTreeView : TreeView
    {
        private object objectToDisplay;
        private List<string> chosenFieldNames = new List<string>();

        public FieldChooseTreeView()
        {
            CheckBoxes = true;
            AfterCheck += FieldChooseTreeView_AfterCheck;
        }

        /// <summary>
        /// Classname: a chosen name starts with the class name of its type.
        /// </summary>
        public DescriptionHelper.FieldTypeSelector FieldTypeSelector { get; set; }

        /// <summary>
        /// A list of DescriptionHelper.ObjectType; null shows nothing.
        /// </summary>
        public object ObjectToDisplay
        {
            get { return objectToDisplay; }
            set
            {
                objectToDisplay = value;
                List<string> chosen = chosenFieldNames;
                Nodes.Clear();
                List<DescriptionHelper.ObjectType> types = value as List<DescriptionHelper.ObjectType>;
                if (types != null)
                {
                    foreach (DescriptionHelper.ObjectType type in types)
                    {
                        TreeNode root = Nodes.Add(type.Type.Name);
                        string prefix = FieldTypeSelector == DescriptionHelper.FieldTypeSelector.Classname ? type.Type.Name + "." : string.Empty;
                        foreach (string name in DescriptionHelper.Instance.GetFieldNames(type))
                        {
                            AddNode(root, prefix + name);
                        }
                    }
                }
                ChoosenFieldNames = chosen;
            }
        }

        private static void AddNode(TreeNode root, string fieldName)
        {
            TreeNode node = root;
            foreach (string part in fieldName.Split('.'))
            {
                TreeNode child = null;
                foreach (TreeNode n in node.Nodes)
                {
                    if (n.Text == part)
                    {
                        child = n;
                    }
                }
                node = child ?? node.Nodes.Add(part);
            }
            node.Tag = fieldName;
        }

        /// <summary>
        /// The checked fields in tree order, followed by given names the tree does not hold.
        /// </summary>
        public List<string> ChoosenFieldNames
        {
            get
            {
                List<string> names = new List<string>();
                List<string> known = new List<string>();
                foreach (TreeNode node in Leaves(Nodes))
                {
                    known.Add((string)node.Tag);
                    if (node.Checked)
                    {
                        names.Add((string)node.Tag);
                    }
                }
                names.AddRange(chosenFieldNames.FindAll(name => !known.Contains(name)));
                return names;
            }
            set
            {
                chosenFieldNames = value ?? new List<string>();
                foreach (TreeNode node in Leaves(Nodes))
                {
                    node.Checked = chosenFieldNames.Contains((string)node.Tag);
                }
            }
        }

        private static IEnumerable<TreeNode> Leaves(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is string)
                {
                    yield return node;
                }
                foreach (TreeNode leaf in Leaves(node.Nodes))
                {
                    yield return leaf;
                }
            }
        }

        public void CheckAllNodes(bool check)
        {
            foreach (TreeNode node in Nodes)
            {
                node.Checked = check;
            }
        }

        /// <summary>
        /// A node checked by the user checks or unchecks all nodes below it.
        /// </summary>
        private void FieldChooseTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            foreach (TreeNode child in e.Node.Nodes)
            {
                child.Checked = e.Node.Checked;
            }
        }
    }
}
