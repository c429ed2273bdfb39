/*
 * Shows help PDFs in the pdfView element and plugs into the main view host through IViewControl.
 * When the control is loaded, it opens the project manager guide, but only if no document is shown
 * yet. After that, each ShowHelpEvent raised through Global swaps in the PDF that matches the
 * requested HelpType. Every path is built from the folder of the executing assembly plus a
 * HelpDocs subfolder. The interface members report that this view has no ribbon tab and nothing to
 * save.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using TelvoNex.Helpers.Base;

namespace BrireVia.MainViewControls
{

    public partial class HelpViewControl : NsUserControlBase, IViewControl
    {
        public HelpViewControl()
        {
            // InitializeComponent has to run before the subscriptions below, so that pdfView
            // exists before any handler can touch it.
            InitializeComponent();

            // The subscription is made in the constructor rather than in Loaded. So a help request
            // raised before the control is first shown still sets the document, and the Loaded
            // check then keeps that choice.
            Global.ShowHelpEvent += new ShowHelpHandler(Global_ShowHelpEvent);
            Loaded += HelpViewControl_Loaded;

        }

        /// <summary>
        /// Loaded can fire again each time the control is re-added to the tree. The project manager
        /// guide is shown only when no guide has been chosen yet, so a guide picked by a help
        /// request is kept.
        /// </summary>
        void HelpViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (pdfView.DocumentSource != null)
                return;
            // Location is the full path of the assembly file, and GetDirectoryName drops the file
            // name. An assembly at X\app.exe therefore gives X\HelpDocs\ followed by the PDF name.
            string path = string.Format(@"{0}\HelpDocs\BrireVia_Publisher_2014_projektu_vadovu_VV.pdf", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            pdfView.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource(new Uri(path));
        }

        void Global_ShowHelpEvent(HelpType type)
        {
            // A HelpType value that matches none of the four cases falls through the switch and
            // leaves the current document as it is.
            switch (type)
            {
                // This case loads the same file that the Loaded handler opens by default.
                case HelpType.PM:
                    {
                        string path = string.Format(@"{0}\HelpDocs\BrireVia_Publisher_2014_projektu_vadovu_VV.pdf", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        pdfView.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource(new Uri(path));
                        
                        break;
                    }

                case HelpType.AU:
                    {
                        string path = string.Format(@"{0}\HelpDocs\BrireVia_Publisher_2014_autoriu_VV.pdf", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        pdfView.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource(new Uri(path));
                        
                        break;
                    }

                case HelpType.XP:
                    {
                        string path = string.Format(@"{0}\HelpDocs\BrireVia_Publisher_2014_ekspertu_VV.pdf", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        pdfView.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource(new Uri(path));
                        
                        break;
                    }

                case HelpType.IG:
                    {
                        string path = string.Format(@"{0}\HelpDocs\BrireVia_Idiegimas.pdf", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        pdfView.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource(new Uri(path));
                        
                        break;
                    }

            }
        }

        #region InterfaceMembers

        /// <summary>
        /// Backing field for ControlId. It is only stored and returned here, and it stays null
        /// until a caller assigns it.
        /// </summary>
        string formID;
        public string ControlId
        {
            get
            {
                return formID;
            }
            set
            {
                formID = value;
            }
        }

        /// <summary>
        /// Returning null tells the host that this view contributes no ribbon tab of its own.
        /// </summary>
        public Telerik.Windows.Controls.RadRibbonTab TabControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Always false, because the help view holds no editable data, which is why DoSave below is
        /// empty.
        /// </summary>
        public bool NeedToSave
        {
            get
            {
                return false;
            }
        }

        public void DoSave()
        {
        }
      
        #endregion

    }
}
