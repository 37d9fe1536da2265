using System;
using System.Diagnostics;
using AddinExpress.MSO;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using AddinExpress.OL;

using System.Windows.Forms;
using System.Drawing;
using LDOfficeCore.logic;
using LDOfficeCore.config;
using LDOfficeCore.form;
using BelleLia.form;
using BelleLia.Resources;


using NLog;

namespace BelleLia {
  // Note: for Outlook project use [Guid][ProgId] attributes

  [GuidAttribute("965341E9-B5E1-4003-8E18-1BA1EE121457"), 
   ProgIdAttribute("BelleLia.AddinModule")]

  public class AddinModule : ADXAddinModule {
    static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
    private SolviVoAddIn solvivoAddin;
    private ADXCommandBarButton importAttachmentButton;
    private ADXRibbonTab composeRibbonTab;
    private ADXRibbonGroup actionsRibbonGroup;
    private ADXRibbonButton attachmentRibbonButton;
    private ADXCommandBarButton aboutButton;
    private ADXRibbonTab mainRibbonTab;
    private ADXRibbonGroup importRibbonGroup;
    private ADXRibbonButton emailsRibbonButton;
    private ADXRibbonButton attachmentsRibbonButton;
    private ADXRibbonGroup otherRibbonGroup;
    private ADXRibbonButton settingsRibbonMenuButton;
    private ADXRibbonSplitButton helpRibbonSplitButton;
    private ADXRibbonMenu helpRibbonMenu;
    private ADXRibbonButton helpRibbonMenuButton;
    private ADXRibbonButton aboutRibbonMenuButton;
    private ImageList imageList32;
    private ADXRibbonContextMenu emailContextMenu;
    private ADXRibbonMenuSeparator emailContextMenuSeparator;
    private ADXRibbonButton saveInSolviVoRibbonButton;
    private OutlookConfigurationForm outlookConfig;
    private SaveInForm saveInForm;
    private ADXOutlookAppEvents adxOutlookEvents;
    private ADXOlFormsManager adxOlFormsManager1;
    private ADXOlFormsCollectionItem adxOlFormsCollectionItem1;
    private ADXRibbonTab readRibbonTab;
    private ADXRibbonGroup uploadRibbonGroup;
    private ADXRibbonButton uploadAttachmentsButton;
    private ADXRibbonButton uploadMessageButton;
    private ADXRibbonContextMenu folderContextMenu;
    private ADXRibbonMenuSeparator folderContextMenuSeparator;
    private ADXRibbonButton activityLogRibbonButton;
    private ImageList imageList64;
    #region Constructor, used by Add-in Express 
    public AddinModule() {
      try {
        InitializeComponent();

        rm = new System.Resources.ResourceManager(typeof(OutlookStrings));
        applyLocalization();

        solvivoAddin = new SolviVoAddIn();
      }
      catch (Exception e) { 
        log.Error(e, "Exception in AddinModule() constructor");
      };
    }

    private void applyLocalization() {
      import.Caption = OutlookStrings.saveEmails;
      importAttachmentButton.Caption = OutlookStrings.importAttachments;
      configure.Caption = OutlookStrings.configure;
      aboutButton.Caption = OutlookStrings.about;

      actionsRibbonGroup.Caption = OutlookStrings.actions;
      attachmentRibbonButton.Caption = OutlookStrings.attachFiles;

      importRibbonGroup.Caption = OutlookStrings.save;
      emailsRibbonButton.Caption = OutlookStrings.emails;
      attachmentsRibbonButton.Caption = OutlookStrings.attachments;

      otherRibbonGroup.Caption = OutlookStrings.other;
      settingsRibbonMenuButton.Caption = OutlookStrings.settings;
      helpRibbonSplitButton.Caption = OutlookStrings.help;
      helpRibbonMenuButton.Caption = OutlookStrings.help;
      aboutRibbonMenuButton.Caption = OutlookStrings.about;

      saveInSolviVoRibbonButton.Caption = OutlookStrings.saveToSolviVo;

      uploadAttachmentsButton.Caption = OutlookStrings.uploadAttachments;
      uploadMessageButton.Caption = OutlookStrings.uploadMessage;
    }
    #endregion

    #region Add-in custom methods and properties

    private OutlookItemsEventsWF itemEvents = null;

    public Microsoft.Office.Interop.Outlook._Application OutlookApp {
      get { return (HostApplication as Microsoft.Office.Interop.Outlook._Application); }
    }

    private void import_Click(object sender) {
      log.Info("import_Click");

      Microsoft.Office.Interop.Outlook.Explorers explorers = null;
      
      try {
        
        TheSaveInForm.defaultFolderID = TheOutlookConfig.FolderID;
        TheSaveInForm.computeDefaultFolderPath();
        TheSaveInForm.SetWhatToSaveGB(false);
        TheSaveInForm.Text = rm.GetString("emailSaveLocation");
        TheSaveInForm.firstMailSubject = null;

        DialogResult dr;

        try {
          config.OutlookConfigXML configXml = config.OutlookConfigXML.Instance;
          if (!configXml.TitleCompEnabled) {
            String subject;
            int count = this.CountSelectedEmails(OutlookApp.Explorers, out subject);

            if (count == 1) {
              TheSaveInForm.firstMailSubject = subject;
            }
          }
        } catch (Exception e) {
          log.Error(e, "Exception in AddinModule.import_Click");
        }

        dr = TheSaveInForm.ShowDialog();
        if (DialogResult.OK == dr) {
          long folderId = TheSaveInForm.targetFolderID;
          String documentTitle = TheSaveInForm.DocumentTitle;

          explorers = OutlookApp.Explorers;
         
          solvivoAddin.ImportEmails(explorers, config.OutlookConfigXML.Instance, folderId, false, documentTitle);
        }
      }
      catch (Exception e) {
        log.Error(e, "Exception in AddinModule.import_Click");
        MessageBox.Show(rm.GetString("ccsEmailsNOTSAVED"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      } finally {
        if (explorers != null) OutlookUtil.ReleaseComObject(explorers);
      }
    }
    
    private void importComplex_Click(object sender) {
      log.Info("importComplex_Click");

      Microsoft.Office.Interop.Outlook.Explorers explorers = null;
      Microsoft.Office.Interop.Outlook.Selection selection = null;
      Microsoft.Office.Interop.Outlook.Explorer explorer = null;
      
      try {
        
        // show 'Save as' form
        TheSaveInForm.defaultFolderID = TheOutlookConfig.FolderID;
        TheSaveInForm.computeDefaultFolderPath();
        TheSaveInForm.SetWhatToSaveGB(true);
        TheSaveInForm.Text = rm.GetString("saveToSolviVo");
        TheSaveInForm.firstMailSubject = null;

        DialogResult dr;

        try {
          config.OutlookConfigXML configXml = config.OutlookConfigXML.Instance;
          if (!configXml.TitleCompEnabled) {
            String subject;
            int count = this.CountSelectedEmails(OutlookApp.Explorers, out subject);

            if (count == 1) {
              TheSaveInForm.firstMailSubject = subject;
            }
          }
        } catch (Exception e) {
          log.Error(e, "Exception in AddinModule.import_Click");
        }

        dr = TheSaveInForm.ShowDialog();
        if (DialogResult.OK == dr) {
          long folderId = TheSaveInForm.targetFolderID;
          int saveMode = TheSaveInForm.saveMode;
          String documentTitle = TheSaveInForm.DocumentTitle;
          explorers = OutlookApp.Explorers;
          explorer = OutlookApp.ActiveExplorer();
          selection = explorer.Selection;

          switch (saveMode) {
            case 1:
              solvivoAddin.ImportAttachments(selection, config.OutlookConfigXML.Instance, folderId, false);
              break;
            case 2:
              solvivoAddin.ImportBoth(explorers, selection, config.OutlookConfigXML.Instance, folderId, documentTitle);
              break;
            default:
              solvivoAddin.ImportEmails(explorers, config.OutlookConfigXML.Instance, folderId, false, documentTitle);
              break;
          }

        }
      }
      catch (Exception e) {
        log.Error(e, "Exception in AddinModule.importComplex_Click");
        MessageBox.Show(rm.GetString("ccsEmailsNOTSAVED"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      } finally {
        if (explorers != null) OutlookUtil.ReleaseComObject(explorers);
        if (selection != null) OutlookUtil.ReleaseComObject(selection);
        if (explorer != null) OutlookUtil.ReleaseComObject(explorer);
      }
    }
    #endregion

    #region Add-in Express automatic code
    // Required by Add-in Express - do not modify
    // the methods within this region
    private System.Resources.ResourceManager rm = null;

    private void importAttachmentButton_Click(object sender) {
      log.Info("importAttachmentButton_Click");
      
      Microsoft.Office.Interop.Outlook.Explorer explorer = null;
      Microsoft.Office.Interop.Outlook.Selection selection = null;
      
      try {

        TheSaveInForm.defaultFolderID = TheOutlookConfig.FolderID;
        TheSaveInForm.computeDefaultFolderPath();
        TheSaveInForm.SetWhatToSaveGB(false);
        TheSaveInForm.Text = rm.GetString("attachmentSaveLocation");
        TheSaveInForm.firstMailSubject = null;
        DialogResult dr = TheSaveInForm.ShowDialog();
        if (DialogResult.OK == dr) {
          long folderId = TheSaveInForm.targetFolderID;
          explorer = OutlookApp.ActiveExplorer();
          selection = explorer.Selection;
          solvivoAddin.ImportAttachments(selection, config.OutlookConfigXML.Instance, folderId, false);

        }
      }
      catch (Exception e) {
        log.Error(e, "Exception in AddinModule.importAttachmentButton_Click");
        MessageBox.Show(rm.GetString("ccsAttachmentsNOTSAVED"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      } finally {
        if (explorer != null) OutlookUtil.ReleaseComObject(explorer);
        if (selection != null) OutlookUtil.ReleaseComObject(selection);
      }
    }

    private void configure_Click(object sender) {
      TheOutlookConfig.ShowDialog();
    }

    private void about_Click(object sender) {
      LDAboutBox about = new LDAboutBox();
      about.Show();
    }

    private ADXOlExplorerMainMenu mainMenu;
    private ADXCommandBarPopup popup;
    private ADXCommandBarButton import;
    private ADXCommandBarButton configure;
    private System.ComponentModel.IContainer components;

    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
      this.mainMenu = new AddinExpress.MSO.ADXOlExplorerMainMenu(this.components);
      this.popup = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
      this.import = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.importAttachmentButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.configure = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.aboutButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.composeRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
      this.actionsRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
      this.attachmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.imageList64 = new System.Windows.Forms.ImageList(this.components);
      this.imageList32 = new System.Windows.Forms.ImageList(this.components);
      this.mainRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
      this.importRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
      this.emailsRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.attachmentsRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.otherRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
      this.settingsRibbonMenuButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.helpRibbonSplitButton = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
      this.helpRibbonMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
      this.helpRibbonMenuButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.aboutRibbonMenuButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.emailContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
      this.emailContextMenuSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
      this.saveInSolviVoRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
      this.adxOlFormsManager1 = new AddinExpress.OL.ADXOlFormsManager(this.components);
      this.adxOlFormsCollectionItem1 = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
      this.readRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
      this.uploadRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
      this.uploadMessageButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.uploadAttachmentsButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.folderContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
      this.folderContextMenuSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
      this.activityLogRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
      // 
      // mainMenu
      // 
      this.mainMenu.CommandBarName = "Menu Bar";
      this.mainMenu.CommandBarTag = "32663e6f-5298-4846-9992-b8059226334c";
      this.mainMenu.Controls.Add(this.popup);
      this.mainMenu.Temporary = true;
      this.mainMenu.UpdateCounter = 3;
      this.mainMenu.UseForRibbon = true;
      // 
      // popup
      // 
      this.popup.Before = 7;
      this.popup.Caption = "SolviVo";
      this.popup.Controls.Add(this.import);
      this.popup.Controls.Add(this.importAttachmentButton);
      this.popup.Controls.Add(this.configure);
      this.popup.Controls.Add(this.aboutButton);
      this.popup.ControlTag = "26c5c726-2d1e-4121-8e0f-692aa7820812";
      this.popup.Temporary = true;
      this.popup.UpdateCounter = 9;
      // 
      // import
      // 
      this.import.Caption = "Save e-mail(s)";
      this.import.ControlTag = "e6b75742-754b-4e58-889c-365eeb56160d";
      this.import.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.import.Temporary = true;
      this.import.UpdateCounter = 5;
      this.import.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.import_Click);
      // 
      // importAttachmentButton
      // 
      this.importAttachmentButton.Caption = "Import attachment(s)";
      this.importAttachmentButton.ControlTag = "15116f1d-a3df-4671-a98f-eaa314e866c0";
      this.importAttachmentButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.importAttachmentButton.Temporary = true;
      this.importAttachmentButton.UpdateCounter = 5;
      this.importAttachmentButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.importAttachmentButton_Click);
      // 
      // configure
      // 
      this.configure.Caption = "Configure";
      this.configure.ControlTag = "eccd89ff-7553-4b33-8e2b-25846598ffdc";
      this.configure.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.configure.Temporary = true;
      this.configure.UpdateCounter = 3;
      this.configure.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.configure_Click);
      // 
      // aboutButton
      // 
      this.aboutButton.BeginGroup = true;
      this.aboutButton.Caption = "About";
      this.aboutButton.ControlTag = "b5fe440f-c21d-470a-94d8-cd1d01df7acd";
      this.aboutButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.aboutButton.Temporary = true;
      this.aboutButton.UpdateCounter = 2;
      this.aboutButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.about_Click);
      // 
      // composeRibbonTab
      // 
      this.composeRibbonTab.Caption = "SolviVo";
      this.composeRibbonTab.Controls.Add(this.actionsRibbonGroup);
      this.composeRibbonTab.Id = "adxRibbonTab_6434a7c798ec4ab98de134d16472e644";
      this.composeRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
      // 
      // actionsRibbonGroup
      // 
      this.actionsRibbonGroup.Caption = "Actions";
      this.actionsRibbonGroup.Controls.Add(this.attachmentRibbonButton);
      this.actionsRibbonGroup.Id = "adxRibbonGroup_5a4499f5eae34ad494350bd6874931fc";
      this.actionsRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.actionsRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
      // 
      // attachmentRibbonButton
      // 
      this.attachmentRibbonButton.Caption = "Attach Files";
      this.attachmentRibbonButton.Id = "adxRibbonButton_94f2804839fa4bbe8e4959ff46e570b0";
      this.attachmentRibbonButton.Image = 4;
      this.attachmentRibbonButton.ImageList = this.imageList64;
      this.attachmentRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.attachmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
      this.attachmentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.attachmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.attachmentRibbonButton_OnClick);
      // 
      // imageList64
      // 
      this.imageList64.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList64.ImageStream")));
      this.imageList64.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList64.Images.SetKeyName(0, "277559_guardar_email_letter_save as_mail_save_floppy_message_disk_drive_envelope.png");
      this.imageList64.Images.SetKeyName(1, "277546_guardar_clip_disk_save_attach_mail_floppy_paperclip.png");
      this.imageList64.Images.SetKeyName(2, "1727720_.svg_blue_information_help_question_query_circle 64.png");
      this.imageList64.Images.SetKeyName(3, "299098_cogs_icon.png");
      this.imageList64.Images.SetKeyName(4, "4203017_archive_big data_document_magnifying glass_search_icon.png");
      this.imageList64.Images.SetKeyName(5, "4208601_settings_gears_development_cogs.png");
      this.imageList64.Images.SetKeyName(6, "apple-touch-icon-60x60.png");
      // 
      // imageList32
      // 
      this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
      this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList32.Images.SetKeyName(0, "save.png");
      this.imageList32.Images.SetKeyName(1, "save_as.png");
      this.imageList32.Images.SetKeyName(2, "gears.png");
      this.imageList32.Images.SetKeyName(3, "help2.ico");
      this.imageList32.Images.SetKeyName(4, "server_mail_upload.png");
      this.imageList32.Images.SetKeyName(5, "server_attachment.png");
      this.imageList32.Images.SetKeyName(6, "folder_view.png");
      this.imageList32.Images.SetKeyName(7, "LD_Outlook_logo32x32.png");
      this.imageList32.Images.SetKeyName(8, "favicon-32x32.png");
      // 
      // mainRibbonTab
      // 
      this.mainRibbonTab.Caption = "SolviVo";
      this.mainRibbonTab.Controls.Add(this.importRibbonGroup);
      this.mainRibbonTab.Controls.Add(this.otherRibbonGroup);
      this.mainRibbonTab.Id = "adxRibbonTab_8993ede8d0504bbdbd949a572015f8e5";
      this.mainRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // importRibbonGroup
      // 
      this.importRibbonGroup.Caption = "Save";
      this.importRibbonGroup.Controls.Add(this.emailsRibbonButton);
      this.importRibbonGroup.Controls.Add(this.attachmentsRibbonButton);
      this.importRibbonGroup.Id = "adxRibbonGroup_2bf5390f42734d4fa03a97dbee64d236";
      this.importRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.importRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // emailsRibbonButton
      // 
      this.emailsRibbonButton.Caption = "E-mails";
      this.emailsRibbonButton.Id = "adxRibbonButton_bd3fb70d262847dba0b07f2d39cf0f55";
      this.emailsRibbonButton.Image = 0;
      this.emailsRibbonButton.ImageList = this.imageList64;
      this.emailsRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.emailsRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.emailsRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.emailsRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.emailsRibbonButton_OnClick);
      // 
      // attachmentsRibbonButton
      // 
      this.attachmentsRibbonButton.Caption = "Attachments";
      this.attachmentsRibbonButton.Id = "adxRibbonButton_70b02de33d204a6091658bcd8bf8e3db";
      this.attachmentsRibbonButton.Image = 1;
      this.attachmentsRibbonButton.ImageList = this.imageList64;
      this.attachmentsRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.attachmentsRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.attachmentsRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.attachmentsRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.attachmentsRibbonButton_OnClick);
      // 
      // otherRibbonGroup
      // 
      this.otherRibbonGroup.Caption = "Other";
      this.otherRibbonGroup.Controls.Add(this.settingsRibbonMenuButton);
      this.otherRibbonGroup.Controls.Add(this.helpRibbonSplitButton);
      this.otherRibbonGroup.Id = "adxRibbonGroup_aa3b0928c8104d67a3966401ecd50320";
      this.otherRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.otherRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // settingsRibbonMenuButton
      // 
      this.settingsRibbonMenuButton.Caption = "Settings";
      this.settingsRibbonMenuButton.Id = "adxRibbonButton_8d0c07361d504f6f8929a5665773bd9e";
      this.settingsRibbonMenuButton.Image = 5;
      this.settingsRibbonMenuButton.ImageList = this.imageList64;
      this.settingsRibbonMenuButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.settingsRibbonMenuButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.settingsRibbonMenuButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.settingsRibbonMenuButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.settingsRibbonMenuButton_OnClick);
      // 
      // helpRibbonSplitButton
      // 
      this.helpRibbonSplitButton.Caption = "help";
      this.helpRibbonSplitButton.Controls.Add(this.helpRibbonMenu);
      this.helpRibbonSplitButton.Id = "adxRibbonSplitButton_93e0a19fe3474940845f2fc3f4cee444";
      this.helpRibbonSplitButton.Image = 2;
      this.helpRibbonSplitButton.ImageList = this.imageList64;
      this.helpRibbonSplitButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.helpRibbonSplitButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.helpRibbonSplitButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.helpRibbonSplitButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.helpRibbonMenuButton_OnClick);
      // 
      // helpRibbonMenu
      // 
      this.helpRibbonMenu.Caption = "help";
      this.helpRibbonMenu.Controls.Add(this.helpRibbonMenuButton);
      this.helpRibbonMenu.Controls.Add(this.aboutRibbonMenuButton);
      this.helpRibbonMenu.Id = "adxRibbonMenu_7350794d37b846dc9f7b1fe697f2fef3";
      this.helpRibbonMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.helpRibbonMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // helpRibbonMenuButton
      // 
      this.helpRibbonMenuButton.Caption = "Help";
      this.helpRibbonMenuButton.Id = "adxRibbonButton_1a0b81317e2a4a34910fb4835d8df955";
      this.helpRibbonMenuButton.Image = 2;
      this.helpRibbonMenuButton.ImageList = this.imageList64;
      this.helpRibbonMenuButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.helpRibbonMenuButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.helpRibbonMenuButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.helpRibbonMenuButton_OnClick);
      // 
      // aboutRibbonMenuButton
      // 
      this.aboutRibbonMenuButton.Caption = "About";
      this.aboutRibbonMenuButton.Id = "adxRibbonButton_027711b776ad4340a12f9bf23323df89";
      this.aboutRibbonMenuButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.aboutRibbonMenuButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.aboutRibbonMenuButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.aboutRibbonMenuButton_OnClick);
      // 
      // emailContextMenu
      // 
      this.emailContextMenu.ContextMenuNames.Add("Outlook.Explorer.ContextMenuMailItem");
      this.emailContextMenu.ContextMenuNames.Add("Outlook.Explorer.ContextMenuMultipleItems");
      this.emailContextMenu.Controls.Add(this.emailContextMenuSeparator);
      this.emailContextMenu.Controls.Add(this.saveInSolviVoRibbonButton);
      this.emailContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // emailContextMenuSeparator
      // 
      this.emailContextMenuSeparator.Caption = "adxRibbonMenuSeparator1";
      this.emailContextMenuSeparator.Id = "adxRibbonMenuSeparator_6f023342dc844b5eb24c1a8ca7d4126a";
      this.emailContextMenuSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // saveInSolviVoRibbonButton
      // 
      this.saveInSolviVoRibbonButton.Caption = "Save to SolviVo";
      this.saveInSolviVoRibbonButton.Id = "adxRibbonButton_a164c0251225431bafdbbec0eb3ed971";
      this.saveInSolviVoRibbonButton.Image = 6;
      this.saveInSolviVoRibbonButton.ImageList = this.imageList64;
      this.saveInSolviVoRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.saveInSolviVoRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.saveInSolviVoRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.saveInSolviVoRibbonButton_OnClick);
      // 
      // adxOutlookEvents
      // 
      this.adxOutlookEvents.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookEvents_ItemSend);
      this.adxOutlookEvents.Quit += new System.EventHandler(this.adxOutlookEvents_Quit);
      // 
      // adxOlFormsManager1
      // 
      this.adxOlFormsManager1.Items.Add(this.adxOlFormsCollectionItem1);
      this.adxOlFormsManager1.SetOwner(this);
      // 
      // adxOlFormsCollectionItem1
      // 
      this.adxOlFormsCollectionItem1.FormClassName = "BelleLia.ADXOlForm2";
      this.adxOlFormsCollectionItem1.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.olMail;
      this.adxOlFormsCollectionItem1.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.BottomSubpane;
      this.adxOlFormsCollectionItem1.InspectorMode = AddinExpress.OL.ADXOlInspectorMode.Compose;
      // 
      // readRibbonTab
      // 
      this.readRibbonTab.Caption = "readRibbonTab";
      this.readRibbonTab.Controls.Add(this.uploadRibbonGroup);
      this.readRibbonTab.Id = "adxRibbonTab_5dffdbea9530427396ff8aacc39feced";
      this.readRibbonTab.IdMso = "TabReadMessage";
      this.readRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
      // 
      // uploadRibbonGroup
      // 
      this.uploadRibbonGroup.Caption = "SolviVo";
      this.uploadRibbonGroup.Controls.Add(this.uploadMessageButton);
      this.uploadRibbonGroup.Controls.Add(this.uploadAttachmentsButton);
      this.uploadRibbonGroup.Id = "adxRibbonGroup_bb37fbb781bb44e8a7d1ee560930237e";
      this.uploadRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.uploadRibbonGroup.InsertAfterIdMso = "GroupRespond";
      this.uploadRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
      // 
      // uploadMessageButton
      // 
      this.uploadMessageButton.Caption = "Upload Message";
      this.uploadMessageButton.Id = "adxRibbonButton_a605e8f73b824f41ae1bbc40e2663eb2";
      this.uploadMessageButton.Image = 0;
      this.uploadMessageButton.ImageList = this.imageList64;
      this.uploadMessageButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.uploadMessageButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
      this.uploadMessageButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.uploadMessageButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.uploadMessageButton_OnClick);
      // 
      // uploadAttachmentsButton
      // 
      this.uploadAttachmentsButton.Caption = "Upload Attachments";
      this.uploadAttachmentsButton.Id = "adxRibbonButton_df3481855e604df99c5d99f03c4c5126";
      this.uploadAttachmentsButton.Image = 1;
      this.uploadAttachmentsButton.ImageList = this.imageList64;
      this.uploadAttachmentsButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.uploadAttachmentsButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
      this.uploadAttachmentsButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
      this.uploadAttachmentsButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.uploadAttachmentsButton_OnClick);
      // 
      // folderContextMenu
      // 
      this.folderContextMenu.ContextMenuNames.Add("Outlook.Explorer.ContextMenuFolder");
      this.folderContextMenu.Controls.Add(this.folderContextMenuSeparator);
      this.folderContextMenu.Controls.Add(this.activityLogRibbonButton);
      this.folderContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // folderContextMenuSeparator
      // 
      this.folderContextMenuSeparator.Caption = "adxRibbonMenuSeparator1";
      this.folderContextMenuSeparator.Id = "adxRibbonMenuSeparator_fa4e3e7ad0234ebba44bfe3238d125d9";
      this.folderContextMenuSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // activityLogRibbonButton
      // 
      this.activityLogRibbonButton.Caption = "Activity Log";
      this.activityLogRibbonButton.Id = "adxRibbonButton_37655a17607942f589aa6f4fadd580f4";
      this.activityLogRibbonButton.Image = 6;
      this.activityLogRibbonButton.ImageList = this.imageList64;
      this.activityLogRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.activityLogRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.activityLogRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.activityLogRibbonButton_OnClick);
      // 
      // AddinModule
      // 
      this.AddinName = "BelleLia";
      this.Description = "Allows to store emails in SolviVo and attach documents to outgoing messages";
      this.Images = this.imageList32;
      this.RegisterForAllUsers = true;
      this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
      this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);

    }

    private void uploadMessageButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      log.Debug("uploadMessageButton_OnClick");

      try {
        Microsoft.Office.Interop.Outlook.MailItem mail = OutlookApp.ActiveInspector().CurrentItem;
        
        TheSaveInForm.defaultFolderID = TheOutlookConfig.FolderID;
        TheSaveInForm.computeDefaultFolderPath();
        TheSaveInForm.SetWhatToSaveGB(false);
        TheSaveInForm.Text = rm.GetString("emailSaveLocation");
        TheSaveInForm.firstMailSubject = null;

        if (!config.OutlookConfigXML.Instance.TitleCompEnabled) {
          TheSaveInForm.firstMailSubject = mail.Subject;
        }

        DialogResult dr = TheSaveInForm.ShowDialog();
        if (DialogResult.OK == dr) {
          long folderId = TheSaveInForm.targetFolderID;
          String documentTitle = TheSaveInForm.DocumentTitle;

          solvivoAddin.ImportSingleEmail(mail, config.OutlookConfigXML.Instance, folderId, documentTitle, true, false);
        }
      }
      catch (Exception e) {
        log.Error(e, "Exception in AddinModule.uploadEmailButton_OnClick");
        MessageBox.Show(rm.GetString("ccsEmailsNOTSAVED"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private void uploadAttachmentsButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {

      try {
        Microsoft.Office.Interop.Outlook.MailItem item = OutlookApp.ActiveInspector().CurrentItem;
        
        TheSaveInForm.defaultFolderID = TheOutlookConfig.FolderID;
        TheSaveInForm.computeDefaultFolderPath();
        TheSaveInForm.SetWhatToSaveGB(false);
        TheSaveInForm.Text = rm.GetString("attachmentSaveLocation");
        TheSaveInForm.firstMailSubject = null;

        DialogResult dr = TheSaveInForm.ShowDialog();
        if (DialogResult.OK == dr) {
          long folderId = TheSaveInForm.targetFolderID;

          solvivoAddin.ImportAttachments(item, config.OutlookConfigXML.Instance, folderId, false);
        }
      }
      catch (Exception e) {
        log.Error(e, "Exception in AddinModule.uploadAttachmentsButton_OnClick");
        MessageBox.Show(rm.GetString("ccsAttachmentsNOTSAVED"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private void activityLogRibbonButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      activityLog_Click(sender);
    }

    private void saveInSolviVoRibbonButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      importComplex_Click(sender);
    }

    private void attachmentsRibbonButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      importAttachmentButton_Click(sender);
    }

    private void emailsRibbonButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      import_Click(sender);
    }

    private void settingsRibbonMenuButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      configure_Click(sender);
    }

    private void helpRibbonMenuButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      Process.Start("http://docs.vendor.example/en/microsoft-outlook-addin");
    }

    private void aboutRibbonMenuButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      about_Click(sender);
    }

    public override System.ComponentModel.IContainer GetContainer() {
      if (components == null)
        components = new System.ComponentModel.Container();
      return components;
    }

    [ComRegisterFunction()]
    public static void AddinRegister(Type t) {
      ADXAddinModule.ADXRegister(t);
    }

    [ComUnregisterFunction()]
    public static void AddinUnregister(Type t) {
      ADXAddinModule.ADXUnregister(t);
    }

    public override void UninstallControls() {
      base.UninstallControls();
    }

    #endregion
    public OutlookConfigurationForm TheOutlookConfig {
      get {
        if (outlookConfig == null || outlookConfig.IsDisposed) {
          outlookConfig = new OutlookConfigurationForm();
        }
        return outlookConfig;
      }
    }

    /**
     * returns an ExplorerForm instance with the current account from
     * the outlook config
     */
    public ExplorerForm getAttachmentsBrowser() {
      config.OutlookConfigXML configXml = config.OutlookConfigXML.Instance;
      ExplorerForm ab = new ExplorerForm(configXml.getAccount());
      ab.startUp();

      return ab;
    }

    public SaveInForm TheSaveInForm {
      get {
        if (saveInForm == null || saveInForm.IsDisposed) {
          saveInForm = new SaveInForm();
        }
        return saveInForm;
      }
    }

    private void attachmentRibbonButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed) {
      try {
        log.Debug("this.OutlookApp.Version: {}", this.OutlookApp.Version);
        Microsoft.Office.Interop.Outlook.MailItem currentmail = OutlookApp.ActiveInspector().CurrentItem;
        // Open the LD attachment explorer.
        ExplorerForm ab = getAttachmentsBrowser();
        solvivoAddin.AttachFromLD(currentmail, ab);
      } catch (Exception ex) {
        log.Error(ex, "Exception during attachment composition");
        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

      }
    }

    private void adxOutlookEvents_ItemSend(object sender, ADXOlItemSendEventArgs e) {
      if (e.Item is Microsoft.Office.Interop.Outlook._MailItem) {
        Microsoft.Office.Interop.Outlook._MailItem mail = (e.Item as Microsoft.Office.Interop.Outlook._MailItem);

        try {
          mail.Save();
        } catch(Exception ex) {
          log.Warn(ex, "Exception trying to save");
        }

        if (!mail.Sent) {
          // check if autosave enabled for current form instance
          // this is a bit static to accommodate lack of knowledge how to
          // best support multi-window scenario
          if (((System.Collections.CollectionBase)this.adxOlFormsManager1.Items).Count > 0) {
            if (this.adxOlFormsManager1.Items[0].FormInstanceCount > 0) {
              ADXOlForm2 form = ((this.adxOlFormsManager1.Items[0].FormInstances(0)) as ADXOlForm2);
              if (form.checkBoxSaveMailItemFolder.Checked) {
                // Call the solvivo import email routine.
                if (ADXOlForm2.targetFolder != null) {
                  solvivoAddin.ImportOutgoingEmail(mail, form);

                  try {
                    LDOfficeCore.bean.LDFolder folder = ADXOlForm2.targetFolder;

                    // add it to the cache
                    IFolderCache folderCache = FolderCache.GetInstance(10);
                    folderCache.Add(folder);
                  } catch (Exception cacheEx) {
                    log.Warn(cacheEx, "Cache exception");
                  }

                }
              }
            }
          }
        }
      }
    }
    private void AddinModule_AddinStartupComplete(object sender, System.EventArgs e) {
      string assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
      log.Debug("AddinStartupComplete called version: {}", assemblyVersion);

      InitiateSSLTrust();

      Microsoft.Office.Interop.Outlook.MAPIFolder solviVoFolder = CreateSolviVoWatchedFolder();
      if (solviVoFolder != null) {
        itemEvents = new OutlookItemsEventsWF(this);
        itemEvents.SolvivoAddin = solvivoAddin;
        itemEvents.ConnectTo(solviVoFolder, true, false);
      }
    }

    private Microsoft.Office.Interop.Outlook.MAPIFolder CreateSolviVoWatchedFolder() {
      Microsoft.Office.Interop.Outlook.MAPIFolder solviVoFolder = null;
      Microsoft.Office.Interop.Outlook.MAPIFolder root = null;

      try {
        root = OutlookUtil.GetRootFolder(OutlookApp);

        if (root != null)
        {
          solviVoFolder = OutlookUtil.CreateFolder("SolviVo watched folder", root, Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
        }
      }
      finally
      {
        if (root != null) OutlookUtil.ReleaseComObject(root);
      }

      return solviVoFolder;
    }

    /**
    * Sets the security protocols and the certificate validation rule used by this process
    */
    public static void InitiateSSLTrust() {
      try {
        // Enable TLS protocols
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

        // Create a new validation rule on certificate
        System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
      } catch (Exception e) {
        log.Error(e, "Error disabling SSL Trust");
      }
    }

    private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
      // Evaluate validation rules

      bool validCert = (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
      if (!validCert) {
        log.Debug("Certificate error: {}", sslPolicyErrors);
      }

      return validCert;
    }

    private int
      CountSelectedEmails(Microsoft.Office.Interop.Outlook.Explorers explorers, out String firstMailSubject) {
      int selectedEmails = 0;
      firstMailSubject = null;

      for (int i = 1; i <= explorers.Count; ++i) {
        Microsoft.Office.Interop.Outlook.Explorer explorer = explorers[i];

        for (int j = 1; j <= explorer.Selection.Count; ++j) {
          object o = explorer.Selection[j];
          if (o is Microsoft.Office.Interop.Outlook._MailItem) {
            ++selectedEmails;
            if (selectedEmails == 1) {
              Microsoft.Office.Interop.Outlook._MailItem mail = (Microsoft.Office.Interop.Outlook._MailItem)o;
              firstMailSubject = mail.Subject;
            }
          }
        }
      }

      return selectedEmails;
    }
    
    private void adxOutlookEvents_Quit(object sender, EventArgs e) {
      log.Debug("adxOutlookEvents_Quit");
      SessionManager.ShutDown();
    }

    private void activityLog_Click(object sender) {
      ActivityLogForm activityLog = new ActivityLogForm();
      activityLog.Messages = OutlookItemsEventsWF.Messages;
      activityLog.CountImported = OutlookItemsEventsWF.CountImported;
      activityLog.CountProcessed = OutlookItemsEventsWF.CountProcessed;

      activityLog.Show();
    }
  }

}
