/*
 * Edits one predicate, a domain plus a pattern, within a module explorer module, and keeps it in
 * step with a JSON object. MapSICConfigObject reads the "domain" and "pattern" keys from a
 * JObject, keeps that object as OriginalObject and ends by clearing IsDirty. UnMapSICConfigObject
 * hands the current values back to MapToJObject.Process with that same object, and RevertModel
 * loads it again. A PropertyChanged subscription passes a dirty predicate on to its owner module,
 * and the Accept command closes the window with a true dialog result.
 */
namespace Sitecore.JalvaZa.VSIX_Shared.SitecoreModuleExplorer.ViewModels.Predicates
{
  using Microsoft;
  using Newtonsoft.Json.Linq;
  using System;
  using System.Text.RegularExpressions;
  using global::SYMENIA.VSIX.Behaviors.Contracts;
  using global::SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
  using global::SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
  using global::SYMENIA.WPFLibrary.Support;
  using global::SYMENIA.VSIX.JSON;
  using Sitecore.DevEx.Serialization.Models.Roles;
  using System.ComponentModel;

  public abstract class BasePredicateModuleExplorerViewModel : ModuleExplorerModuleEditorViewModelBase, ISVSConfigMapper<JObject>, INewElementClient, ICloseWindowEventSource, IOrderedObject
  {
    [NotificationProperty]
    public abstract string Domain { get; set; }

    [NotificationProperty]
    public abstract string Pattern { get; set; }

    public JObject OriginalObject { get; set; }

    public int ObjectOrder { get; set; }

    /// <summary>
    /// The two values are joined with a backslash, so Domain "master" and Pattern "abc" give the
    /// caption "master\abc".
    /// </summary>
    protected override string FrameCaption => $"{Domain}\\{Pattern}";

    protected BasePredicateModuleExplorerViewModel(ModuleExplorerModuleViewModel ownerModule)
      : base(ownerModule)
    {
      // The view model subscribes to its own change events so that an IsDirty change can reach the
      // owner module.
      base.PropertyChanged += new PropertyChangedEventHandler(this.OnPropertyChanged);
    }

    protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Changes to other properties are ignored, and so is every change when there is no owner
      // module.
      if (e.PropertyName != "IsDirty" || (object)this.OwnerModule == null)
        return;
      // Only a true value is passed on, so clearing this flag leaves the owner module's flag as it
      // is.
      if (this.IsDirty)
        this.OwnerModule.IsDirty = true;
    }

    protected virtual string CleanPattern(string pattern)
    {
      // Each asterisk becomes a marker, so "a*b" turns into "a%asterix%b"; the pattern must not be
      // null.
      return pattern.Replace("*", "%asterix%");
    }

    protected void MapSitecoreObjectToViewModel(IPredicateItem packagePredicate)
    {
      // The model is marked read-only before the package predicate's values are copied in.
      this.ModelReadOnly = true;
      this.Domain = packagePredicate.Domain;
      this.Pattern = packagePredicate.Pattern;
    }

    public virtual void MapSICConfigObject(JObject mappableObject)
    {
      // A null object returns at once, leaving OriginalObject and IsDirty unchanged.
      if (mappableObject == null)
        return;
      // The object is stored before parsing, so RevertModel and UnMapSICConfigObject use it even
      // when parsing fails.
      this.OriginalObject = mappableObject;
      try
      {
        MapFromJObject.Process(mappableObject, (MapFromJObjectConfig config) => config.MapString("domain", val => this.Domain = val).MapString("pattern", val => this.Pattern = val));
      }
      catch (Exception ex)
      {
        this.HandleMapException(mappableObject, ex);
        this.InvalidJSONFormat = true;
      }
      // The flag is cleared after the values are assigned, so a freshly loaded object counts as
      // unchanged.
      this.IsDirty = false;
    }

    protected abstract void HandleMapException(JObject mappableObject, Exception ex);

    public virtual void UnMapSICConfigObject()
    {
      // Nothing is written back until an object has been loaded.
      if (this.OriginalObject == null)
        return;
      MapToJObject.Process(this.OriginalObject, (MapToJObjectConfig config) => config.Map("domain", this.Domain).Map("pattern", this.Pattern));
    }

    public void RevertModel()
    {
      this.MapSICConfigObject(this.OriginalObject);
      // When OriginalObject is null the call above returns early, but IsDirty is still cleared
      // here.
      this.IsDirty = false;
    }

    public bool IsObjectFor(JObject mappableObject)
    {
      Assumes.NotNull(mappableObject);
      // Both values are compared by exact, case-sensitive equality; a missing key casts to null
      // and matches only a null property.
      return (string)mappableObject["domain"] == this.Domain && (string)mappableObject["pattern"] == this.Pattern;
    }

    public bool IsFileInPredicate(string domain, string name)
    {
      // Domain is compared ignoring case, but Pattern is used as an unanchored regular expression,
      // so the pattern "abc" also matches the name "xabcx".
      return domain.Equals(this.Domain, StringComparison.OrdinalIgnoreCase) && Regex.IsMatch(name, this.Pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }

    public event CloseWindowEventSourceEventHandler CloseWindow;

    /// <summary>
    /// Each read of Accept builds a new RelayCommand.
    /// </summary>
    public RelayCommand Accept => new RelayCommand(new Action(this.DoAccept));

    protected virtual void DoAccept()
    {
      this.RaiseCloseWindow();
    }

    internal virtual void RaiseCloseWindow()
    {
      // The handler is copied to a local so that it cannot become null between the check and the
      // call.
      CloseWindowEventSourceEventHandler windowEventSourceEventHandler = this.CloseWindow;
      if (windowEventSourceEventHandler == null)
        return;
      CloseWindowEventSourceEventArgs e = new CloseWindowEventSourceEventArgs();
      e.DialogResult = new bool?(true);
      windowEventSourceEventHandler(this, e);
    }
  }
}
