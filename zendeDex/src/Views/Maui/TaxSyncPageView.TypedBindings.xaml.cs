/*
 * Builds strongly typed MAUI bindings for the tax sync page, with one static factory for each
 * bound property on three row types: StateTaxSourceRow, TaxTableAuditRow and TaxTableVersionRow.
 * Each factory makes a getter lambda that reads the property directly and a setter lambda that
 * assigns it. It also makes a single change-notification entry naming that property, then passes
 * all three to TypedBinding. Reads and writes go through these lambdas rather than a lookup of the
 * property by name at run time. The name string only tells the binding which PropertyChanged
 * notifications to react to. The factories share no state and can be called in any order.
 */
#pragma warning disable
namespace zendeDex.Views.Maui;

public partial class TaxSyncPageView : global::zendeDex.Ui.MacSafeContentView {
    /// <summary>
    /// Produces a binding typed to StateTaxSourceRow as source and string as value, which reads and
    /// writes the row's StateCode.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSourceStateCodeBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        // The setter captures nothing, so it holds no per-row state; it runs only when the
        // binding's mode pushes values from the target back to the source, for example an edited
        // state code written into the row.
        global::System.Action<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string> _set = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source, string value) => {
            source.StateCode = value;
        };
        // Success is reported as true on every read, so the binding always treats the value as
        // usable; a null StateCode reaches the target as a valid null rather than triggering a
        // fallback from this lambda.
        global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => {
            return (source.StateCode, true);
        };
        // Each entry pairs a function returning the object to watch with a property name. Here the
        // row itself is watched for PropertyChanged raised with "StateCode". If the row never
        // raises that notification, the target keeps the value read when the binding attached.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>(static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => source, "StateCode")
        };
        // TypedBinding takes getter, setter and watch list in that order; the same three-part
        // shape repeats in every factory below, differing only in row type, property and value
        // type.
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds StateTaxSourceRow.SourceUrl as a plain string; the text passes through unchanged in
    /// both directions, since no converter is attached here.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSourceUrlBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string> _set = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source, string value) => {
            // Writes back whatever string the target supplies, including an empty one, with no
            // trimming or checking in this lambda.
            source.SourceUrl = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => {
            return (source.SourceUrl, true);
        };
        // The watched name must match the property name exactly as the row raises it; a mismatch
        // such as different casing would leave the displayed URL stale after the row changes.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>(static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => source, "SourceUrl")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds StateTaxSourceRow.DownloadPathHint, following the same read, write and watch pattern
    /// as the StateCode factory above.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSourceDownloadPathHintBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string> _set = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source, string value) => {
            source.DownloadPathHint = value;
        };
        // The getter cannot fail, because it dereferences the row and returns the property
        // together with a constant true flag.
        global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => {
            return (source.DownloadPathHint, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>(static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => source, "DownloadPathHint")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds StateTaxSourceRow.BundleStatus as a string. This is the last of the four source-row
    /// factories before the audit-row bindings begin.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSourceBundleStatusBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string> _set = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source, string value) => {
            source.BundleStatus = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => {
            return (source.BundleStatus, true);
        };
        // Only BundleStatus is watched, so a change to another property on the same row does not
        // refresh this target.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, object>, string>(static (global::zendeDex.ViewModels.Settings.StateTaxSourceRow source) => source, "BundleStatus")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.StateTaxSourceRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// First of eight factories for TaxTableAuditRow; this one exposes OccurredAt, which is
    /// declared as a string, so the binding carries display text rather than a date value.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditOccurredAtBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            // If the binding writes back, the row receives the target's text verbatim, with no
            // parsing into a date.
            source.OccurredAt = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            return (source.OccurredAt, true);
        };
        // The watch list's function returns the audit row itself rather than a nested object, so a
        // single PropertyChanged subscription on that row is enough.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "OccurredAt")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableAuditRow.StateYear, a string, so any state-and-year combination is formatted
    /// by the row, not by this binding.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditStateYearBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            source.StateYear = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            // The tuple's Value is typed string?, which lets a null StateYear flow to the target
            // without a warning at the read site.
            return (source.StateYear, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "StateYear")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds the audit row's VersionTag; TaxTableVersionRow has its own VersionTag with a separate
    /// factory further down, and the two are not interchangeable, because each lambda is typed to
    /// its own row class.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditVersionTagBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            source.VersionTag = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            return (source.VersionTag, true);
        };
        // Watching "VersionTag" on the audit row is independent of the version row's property of
        // the same name; each binding subscribes only to its own source object.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "VersionTag")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableAuditRow.ImportedBy as a string; the binding neither formats nor validates the
    /// text.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditImportedByBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            // Assigns straight to the row's property, so any side effects live in the ImportedBy
            // setter itself and run on each write-back.
            source.ImportedBy = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            return (source.ImportedBy, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "ImportedBy")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableAuditRow.PreparedReviewedBy; the single property name suggests both roles are
    /// held in one string on the row, and the binding treats it as one opaque value.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditPreparedReviewedByBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            source.PreparedReviewedBy = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            return (source.PreparedReviewedBy, true);
        };
        // One watch entry is enough because the value comes from one property on the row, not from
        // a chain of objects.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "PreparedReviewedBy")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableAuditRow.DualApproval, which is declared as a string rather than a bool, so a
    /// control expecting a boolean would need a converter on the markup side.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditDualApprovalBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            source.DualApproval = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            // Returns the stored text as is; the binding itself adds no true or false
            // interpretation.
            return (source.DualApproval, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "DualApproval")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableAuditRow.SignatureStatus as text, separate from the Signature value bound by
    /// the next factory.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditSignatureStatusBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            source.SignatureStatus = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            return (source.SignatureStatus, true);
        };
        // Only a PropertyChanged notification for "SignatureStatus" refreshes this target; a
        // change to Signature alone leaves the status display unchanged unless the row raises both
        // names.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "SignatureStatus")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableAuditRow.Signature, the last of the audit-row factories, using the same string
    /// getter, setter and single watch entry.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditSignatureBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source, string value) => {
            source.Signature = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => {
            // The full Signature string is handed to the target; no truncation or formatting
            // happens at this step.
            return (source.Signature, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableAuditRow source) => source, "Signature")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableAuditRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// The only factory here whose value type is int: TaxTableVersionRow.Year is bound as an
    /// integer. The target therefore receives a number, for example 2024, and any text formatting
    /// must happen on the target side.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateVersionYearBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        // The setter takes an int, so a write-back must already be an integer by the time it
        // reaches this lambda; the lambda itself parses nothing.
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, int> _set = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source, int value) => {
            source.Year = value;
        };
        // Because int is a value type, Value can never be null here, and the tuple drops the
        // nullable annotation that the string getters carry.
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, (int Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => {
            return (source.Year, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => source, "Year")
        };
        // The generic arguments <TaxTableVersionRow, int> must agree with the getter and setter
        // types; changing Year's type on the row means changing all three together.
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, int>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds the version row's own VersionTag string, distinct from the audit row binding of the
    /// same property name.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateVersionTagBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source, string value) => {
            source.VersionTag = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => {
            return (source.VersionTag, true);
        };
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => source, "VersionTag")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableVersionRow.LastSyncedDisplay, a string already prepared for display, so the
    /// binding shows it as given.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateVersionLastSyncedDisplayBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source, string value) => {
            source.LastSyncedDisplay = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => {
            return (source.LastSyncedDisplay, true);
        };
        // The target updates only when the row raises PropertyChanged for "LastSyncedDisplay";
        // updating an underlying sync time without raising this name leaves the shown text stale.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => source, "LastSyncedDisplay")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableVersionRow.BundledStatus. The source-row property is spelled BundleStatus
    /// while this one is BundledStatus, and each watch string matches its own row's spelling.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateVersionBundledStatusBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source, string value) => {
            source.BundledStatus = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => {
            return (source.BundledStatus, true);
        };
        // Watching "BundledStatus" exactly as spelled here matches the property read by the getter
        // above, which keeps reads and change notifications aligned.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => source, "BundledStatus")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string>(_tget, _set, bindingPaths);
    }
    
    /// <summary>
    /// Binds TaxTableVersionRow.InstallStatus as a string, the last factory in the class, built in
    /// the same three-part form as all the others.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateVersionInstallStatusBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
        global::System.Action<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string> _set = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source, string value) => {
            source.InstallStatus = value;
        };
        global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, (string? Value, bool Success)> _tget = static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => {
            return (source.InstallStatus, true);
        };
        // As elsewhere, the watched object is the row itself, so replacing the whole row as the
        // binding context rebinds from scratch rather than relying on this notification.
        var bindingPaths = new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>[] {
new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, object>, string>(static (global::zendeDex.ViewModels.Settings.TaxTableVersionRow source) => source, "InstallStatus")
        };
        return new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Settings.TaxTableVersionRow, string>(_tget, _set, bindingPaths);
    }
    
}
