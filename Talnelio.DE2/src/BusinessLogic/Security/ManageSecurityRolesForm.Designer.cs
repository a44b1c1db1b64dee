namespace Talnelio.DE2.BusinessLogic.Security
{
    partial class ManageSecurityRolesForm
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ListView listViewRoles;
        private System.Windows.Forms.Button buttonRename;
        private System.Windows.Forms.ListView listViewPermissions;
        private System.Windows.Forms.ColumnHeader columnHeaderAllMembersName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCheckAll;
        private System.Windows.Forms.Button buttonClearAll;
    }
}
