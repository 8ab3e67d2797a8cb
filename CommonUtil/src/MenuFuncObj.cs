/*
 * Holds one menu entry's settings as plain get/set pairs, each property reading and writing its
 * own private field with no validation, conversion or change notification. Nothing in the class
 * links the values together: ParentID, HasChildren, Sort and Level are stored as given, so any
 * consistency between them is left to the code that fills the object. The last two properties hold
 * object references beside the plain data.
 */
using System;
using System.Windows.Forms;

namespace CommonUtil
{
    /// <summary>
    /// The class has only the implicit parameterless constructor, so every int starts at 0, every
    /// string and reference at null, and both DateTime fields at DateTime.MinValue until set.
    /// </summary>
    public class MenuFuncObj
    {
        #region 功能菜单属性定义
        private int menuID;

        public int MenuID
        {
            get { return menuID; }
            set { menuID = value; }
        }
        private string menuName;

        public string MenuName
        {
            get { return menuName; }
            set { menuName = value; }
        }
        /// <summary>
        /// ParentID is not checked against MenuID, so a value equal to the entry's own ID, or to an
        /// ID that matches no entry, is stored unchanged.
        /// </summary>
        private int parentID;

        public int ParentID
        {
            get { return parentID; }
            set { parentID = value; }
        }
        /// <summary>
        /// HasChildren, IsLoadUC and InUse are ints, not bools, so any int value, including
        /// negatives, is accepted as is.
        /// </summary>
        private int hasChildren;

        public int HasChildren
        {
            get { return hasChildren; }
            set { hasChildren = value; }
        }
        private int sort;

        public int Sort
        {
            get { return sort; }
            set { sort = value; }
        }
        private int level;

        public int Level
        {
            get { return this.level; }
            set { this.level = value; }
        }
        private string controlName;

        public string ControlName
        {
            get { return controlName; }
            set { controlName = value; }
        }
        private string controlText;

        public string ControlText
        {
            get { return controlText; }
            set { controlText = value; }
        }
        private int sizeWidth;

        public int SizeWidth
        {
            get { return sizeWidth; }
            set { sizeWidth = value; }
        }
        private int sizeHeight;

        public int SizeHeight
        {
            get { return sizeHeight; }
            set { sizeHeight = value; }
        }
        private int padding;

        public int Padding
        {
            get { return padding; }
            set { padding = value; }
        }
        /// <summary>
        /// The property keeps the spelling BackgroupImage, so renaming it changes the public member
        /// name that callers use.
        /// </summary>
        private string backgroupImage;

        public string BackgroupImage
        {
            get { return this.backgroupImage; }
            set { this.backgroupImage = value; }
        }
        private int isLoadUC;

        public int IsLoadUC
        {
            get { return isLoadUC; }
            set { isLoadUC = value; }
        }
        private string funcDll;

        public string FuncDll
        {
            get { return funcDll; }
            set { funcDll = value; }
        }
        private string nameSpace;

        public string NameSpace
        {
            get { return nameSpace; }
            set { nameSpace = value; }
        }
        private string className;

        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }
        private string loadMethod;

        public string LoadMethod
        {
            get { return loadMethod; }
            set { loadMethod = value; }
        }
        private string closeMethod;

        public string CloseMethod
        {
            get { return closeMethod; }
            set { closeMethod = value; }
        }
        private string spName;

        public string SpName
        {
            get { return spName; }
            set { spName = value; }
        }
        private string designType;

        public string DesignType
        {
            get { return designType; }
            set { designType = value; }
        }
        private string designId;

        public string DesignId
        {
            get { return designId; }
            set { designId = value; }
        }
        private DateTime createDt;

        public DateTime CreateDt
        {
            get { return createDt; }
            set { createDt = value; }
        }
        private DateTime modifyDt;

        public DateTime ModifyDt
        {
            get { return modifyDt; }
            set { modifyDt = value; }
        }
        private int inUse;

        public int InUse
        {
            get { return inUse; }
            set { inUse = value; }
        }
        private string describe;

        public string Describe
        {
            get { return describe; }
            set { describe = value; }
        }

        /// <summary>
        /// UcObj holds a reference, not a copy, and setting it again only replaces that reference
        /// without touching the previous control object.
        /// </summary>
        private UserControl ucObj;

        public UserControl UcObj
        {
            get { return ucObj; }
            set { ucObj = value; }
        }
        /// <summary>
        /// RefUtil is stored as given and may stay null, because the class never creates one
        /// itself.
        /// </summary>
        private ReflectionUtil refUtil;

        public ReflectionUtil RefUtil
        {
            get { return refUtil; }
            set { refUtil = value; }
        }
        #endregion
    }
}
