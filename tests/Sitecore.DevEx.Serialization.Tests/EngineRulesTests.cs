/*
 * Tests the serialization engine's rules: module ordering by references, tree spec scope and
 * push-operation rules, YAML reading and writing, the diff that builds push or pull commands,
 * filesystem validation and repair, descendants following a rename, and role predicates. The
 * shared Item helper builds an item with one shared Title field, one unversioned field with the
 * Excluded id and one English version holding a Text field. The diff tests can therefore vary one
 * field and filter out another. The filesystem tests write real files under uniquely named temp
 * folders and compare the relative paths that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using Sitecore.DevEx.Serialization;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation;
using Sitecore.DevEx.Serialization.Client.Execution;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
using Sitecore.DevEx.Serialization.Models;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate;
using Xunit;

namespace Sitecore.DevEx.Serialization.Tests
{
    public class EngineRulesTests
    {
        /// <summary>
        /// The field ids are random on each run. Title also serves as the template id, and Excluded
        /// is the field the diff predicate filters out.
        /// </summary>
        private static readonly Guid Title = Guid.NewGuid(), Text = Guid.NewGuid(), Excluded = Guid.NewGuid();

        /// <summary>
        /// Items are in the master database. The title and text arguments let a test make two
        /// otherwise equal items differ in one shared field or one versioned field.
        /// </summary>
        internal static ItemData Item(string path, Guid id, Guid parentId, string title = "t", string text = "x")
        {
            var item = new ItemData { Id = id, ParentId = parentId, Path = ItemPath.FromPathString(path), Db = "master", TemplateId = Title };
            item.SharedFields.Add(new ItemFieldValue { FieldId = Title, NameHint = "Title", Value = title });
            item.UnversionedFields.Add(new ItemLanguage { Language = "en", Fields = { new ItemFieldValue { FieldId = Excluded, Value = "e" } } });
            item.Versions.Add(new ItemVersion { Language = "en", VersionNumber = 1, Fields = { new ItemFieldValue { FieldId = Text, NameHint = "Text", Value = text } } });
            return item;
        }

        private static SerializationModuleConfiguration Module(string name, params string[] references) =>
            new SerializationModuleConfiguration { Namespace = name, References = references };

        [Fact]
        public void Modules_AreOrderedByTheirReferences_IgnoringCaseAndSelfReferences_AndALoopIsReported()
        {
            // Site references 'foundation.*' and itself. After Validate, referenced modules come
            // first, and Site's references become the matching names: matched regardless of case,
            // by prefix through '*', with the self-reference dropped.
            var modules = new SerializationModuleConfigurationCollection(new[] { Module("Site", "foundation.*", "Site"), Module("Foundation.Core"), Module("Feature.A", "Foundation.Core") }, NullLoggerFactory.Instance);
            modules.Validate();
            Assert.Equal(new[] { "Foundation.Core", "Feature.A", "Site" }, modules.Select(m => m.Namespace));
            Assert.Equal(new[] { "Foundation.Core" }, modules.Single(m => m.Namespace == "Site").References);

            // A and B reference each other, so neither can be ordered. C resolves, leaving only A
            // and B, in either order, in the error message.
            var loop = new SerializationModuleConfigurationCollection(new[] { Module("A", "B"), Module("B", "A"), Module("C") }, NullLoggerFactory.Instance);
            var error = Assert.Throws<ModuleDependencyException>(() => loop.Validate());
            Assert.Matches("Unresolved modules: (A, B|B, A)$", error.Message);
        }

        [Fact]
        public void TreeSpec_ScopeRulesAndPushOperations()
        {
            // The Ignored rule path is written relative to the spec path, while the Shallow rule
            // path is absolute. The asserts show that both apply under Home.
            var spec = new FilesystemTreeSpec
            {
                Name = "home", Path = ItemPath.FromPathString("/sitecore/content/Home"), Scope = TreeScope.ItemAndDescendants,
                Rules = new List<FilesystemTreeSpecRule>
                {
                    new FilesystemTreeSpecRule { Path = ItemPath.FromPathString("/Ignored"), Scope = TreeScope.Ignored },
                    new FilesystemTreeSpecRule { Path = ItemPath.FromPathString("/sitecore/content/Home/Shallow"), Scope = TreeScope.ItemAndChildren, AllowedPushOperations = AllowedPushOperations.CreateOnly },
                }
            };
            bool Includes(string path) => spec.IncludesPath(ItemPath.FromPathString(path), NullLogger.Instance);

            Assert.True(Includes("/sitecore/content/Home"));
            // Path matching ignores case, so 'home' matches the spec's 'Home'.
            Assert.True(Includes("/sitecore/content/home/a/b"));
            Assert.False(Includes("/sitecore/content/Other"));
            // Everything below the Ignored rule is excluded, at any depth.
            Assert.False(Includes("/sitecore/content/Home/Ignored/x"));
            Assert.True(Includes("/sitecore/content/Home/Shallow/child"));
            // ItemAndChildren on Shallow admits its children but not its grandchildren.
            Assert.False(Includes("/sitecore/content/Home/Shallow/child/grandchild"));
            Assert.Equal(AllowedPushOperations.CreateOnly, spec.GetAllowedPushOperationsForItem(ItemPath.FromPathString("/sitecore/content/Home/Shallow/child"), NullLogger.Instance));
            // An item that no rule matches gets the default CreateUpdateAndDelete, while items
            // under Shallow get that rule's CreateOnly.
            Assert.Equal(AllowedPushOperations.CreateUpdateAndDelete, spec.GetAllowedPushOperationsForItem(ItemPath.FromPathString("/sitecore/content/Home/a"), NullLogger.Instance));

            // DescendantsOnly leaves out the root item itself, and SingleItem leaves out
            // everything below the root.
            spec.Scope = TreeScope.DescendantsOnly;
            Assert.False(Includes("/sitecore/content/Home"));
            spec.Scope = TreeScope.SingleItem;
            Assert.False(Includes("/sitecore/content/Home/a"));
        }

        [Fact]
        public void Yaml_RoundTripsAnItem_AndReadsKeysItDoesNotKnow()
        {
            var formatter = new YamlSerializationFormatter();
            // The text contains a newline and a ': ' sequence, to check that such values survive
            // the YAML round trip.
            var item = Item("/sitecore/content/Home", Guid.NewGuid(), Guid.NewGuid(), text: "line one\nline two: with colon");
            var stream = new MemoryStream();
            formatter.WriteSerializedItem(item, stream).Wait();
            stream.Position = 0;
            var read = formatter.ReadSerializedItem(stream, "home.yml").Result;

            // Diffing the original against the reread item yields no commands, so the round trip
            // lost nothing the diff compares.
            var commands = new CommandBuilder(_ => true).Build(new TreeSpec { Path = item.Path }, new[] { item }, new[] { read }, false).Commands;
            Assert.Empty(commands);
            // The name passed to ReadSerializedItem is recorded as the item's PhysicalPath.
            Assert.Equal("home.yml", read.PhysicalPath);

            // Hand-written YAML with a BranchID and a Type key on its field must still read, and
            // the DB and the field value are taken from it.
            var foreign = "---\nID: \"0de95ae4-41ab-4d01-9eb0-67441b7c2450\"\nParent: \"11111111-1111-1111-1111-111111111111\"\nTemplate: \"e3e2d58c-df95-4230-adc9-279924cece84\"\nPath: /sitecore/content\nDB: web\nBranchID: \"00000000-0000-0000-0000-000000000000\"\nSharedFields:\n- ID: \"06d5295c-ed2f-4a54-9bf2-26228d113318\"\n  Hint: __Icon\n  Type: Icon\n  Value: home.png\n";
            var unicorn = formatter.ReadSerializedItem(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(foreign)), "content.yml").Result;
            Assert.Equal("web", unicorn.Db);
            Assert.Equal("home.png", unicorn.SharedFields.Single().Value);
            // A lone '[' is not valid item YAML. GetAwaiter().GetResult() rethrows the
            // YamlFormatException directly rather than wrapped in an AggregateException.
            Assert.Throws<YamlFormatException>(() => formatter.ReadSerializedItem(new MemoryStream(new byte[] { (byte)'[' }), "bad.yml").GetAwaiter().GetResult());
        }

        [Fact]
        public void Diff_GivesTheCommandsThatMakeTheDestinationLikeTheSource()
        {
            Guid root = Guid.NewGuid(), a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), gone = Guid.NewGuid(), goneChild = Guid.NewGuid(), added = Guid.NewGuid();
            // In the source, a has a new title, b is renamed to b2, c has moved from under b to
            // under a, and 'added' is new.
            var source = new[]
            {
                Item("/r", root, Guid.Empty), Item("/r/a", a, root, title: "new"), Item("/r/b2", b, root), Item("/r/a/c", c, a), Item("/r/added", added, root)
            };
            // The target also holds 'gone' and its child, neither of which the source has.
            var target = new List<ItemData>
            {
                Item("/r", root, Guid.Empty), Item("/r/a", a, root), Item("/r/b", b, root), Item("/r/b/c", c, b), Item("/r/gone", gone, root), Item("/r/gone/child", goneChild, gone)
            };
            // The target's a gets an extra shared field, an extra version 2 and a changed Excluded
            // value. Its update should therefore reset that field and remove version 2, while
            // ignoring the excluded change.
            target[1].SharedFields.Add(new ItemFieldValue { FieldId = Guid.NewGuid(), Value = "only here" });
            target[1].Versions.Add(new ItemVersion { Language = "en", VersionNumber = 2 });
            target[1].UnversionedFields[0].Fields[0].Value = "differs but excluded";
            var spec = new TreeSpec { Path = ItemPath.FromPathString("/r") };

            // The predicate keeps the Excluded field out of the comparison, so its differing value
            // yields no command.
            var commands = new CommandBuilder(id => id != Excluded).Build(spec, source, target, isPush: true).Commands.ToList();

            var update = Assert.IsType<UpdateCommand>(commands.Single(cmd => cmd.SourceItem.Value.Id == a));
            // Item a's commands come in this order: set Title to 'new', reset the field only the
            // target has, then remove version 2.
            Assert.Collection(update.ItemCommands,
                cmd => Assert.Equal("new", Assert.IsType<UpdateFieldCommand>(cmd).ToString().Split("-> ")[1]),
                cmd => Assert.IsType<ResetFieldCommand>(cmd),
                cmd => Assert.Equal(2, Assert.IsType<RemoveVersionCommand>(cmd).VersionNumber));
            Assert.Equal(("b", "b2"), (Assert.IsType<RenameCommand>(commands.Single(cmd => cmd.SourceItem.Value.Id == b)).OldName, ((RenameCommand)commands.Single(cmd => cmd.SourceItem.Value.Id == b)).NewName));
            Assert.IsType<MoveCommand>(commands.Single(cmd => cmd.SourceItem.Value.Id == c));
            Assert.IsType<CreateCommand>(commands.Single(cmd => cmd.SourceItem.Value.Id == added));
            // Only the top deleted item gets a RecycleCommand. Its child produces none, which
            // keeps the total at five: update, rename, move, create and recycle.
            Assert.IsType<RecycleCommand>(commands.Single(cmd => cmd.SourceItem.Value.Id == gone));
            Assert.Equal(5, commands.Count);

            // CreateOnly keeps just the CreateCommand for 'added', and None drops every command.
            spec.AllowedPushOperations = AllowedPushOperations.CreateOnly;
            Assert.IsType<CreateCommand>(Assert.Single(new CommandBuilder(_ => true).Build(spec, source, target, isPush: true).Commands));
            spec.AllowedPushOperations = AllowedPushOperations.None;
            Assert.Empty(new CommandBuilder(_ => true).Build(spec, source, target, isPush: true).Commands);
            // A pull, with isPush false, ignores the spec's None setting and gives the same five
            // commands.
            Assert.Equal(5, new CommandBuilder(id => id != Excluded).Build(spec, source, target, isPush: false).Commands.Count);
        }

        [Fact]
        public void Validation_FindsFaultsInSerializedFiles_AndFixMendsWhatItCan()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "validate-" + Guid.NewGuid().ToString("N"))).FullName;
            var spec = new FilesystemTreeSpec { Name = "home", Path = ItemPath.FromPathString("/sitecore/content/Home"), PhysicalPath = dir, MaxRelativePathLength = 120 };
            var store = new FilesystemTreeDataStore(new YamlSerializationFormatter(), NullLoggerFactory.Instance);
            Guid home = Guid.NewGuid(), about = Guid.NewGuid();
            store.WriteFile(Item("/sitecore/content/Home", home, Guid.NewGuid()), spec, null).Wait();
            store.WriteFile(Item("/sitecore/content/Home/About", about, Guid.NewGuid()), spec, null).Wait();
            // Team's parent is Home, but its file is moved to the folder root, so the file's
            // location disagrees with the item's path.
            var misplaced = store.WriteFile(Item("/sitecore/content/Home/Team", Guid.NewGuid(), home), spec, null).Result;
            File.Move(misplaced.PhysicalPath, Path.Combine(dir, "Team.yml"));
            // The copy gives About's id to a second file name, creating a duplicate id.
            File.Copy(Path.Combine(dir, "Home", "About.yml"), Path.Combine(dir, "Home", "Copy.yml"));
            // Orphan's file sits under a Missing folder that has no Missing item file, and its
            // parent id matches no item.
            store.WriteFile(Item("/sitecore/content/Home/Missing/Orphan", Guid.NewGuid(), Guid.NewGuid()), spec, null).Wait();
            var validator = new FilesystemValidator(NullLoggerFactory.Instance);
            // Returns true when no faults remain. With fix set to true, the result reflects the
            // state after repair.
            bool Validate(bool fix) => validator.ValidateSubtrees(new List<FilesystemTreeSpec> { spec }, store, fix, false, CancellationToken.None).Result;

            // A plain pass reports faults, the fixing pass mends them and succeeds, and a second
            // plain pass then finds nothing to report.
            Assert.False(Validate(false));
            Assert.True(Validate(true));
            Assert.True(Validate(false));
            // After repair, Team is back under Home and the copy and orphan files are gone.
            // Separators are turned into '/' so the comparison holds on any OS.
            Assert.Equal(new[] { "Home.yml", "Home/About.yml", "Home/Team.yml" }, Directory.GetFiles(dir, "*.yml", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f).Replace('\\', '/')).OrderBy(f => f));
            // About was written with a random parent id, which the fix has replaced with Home's
            // id.
            Assert.Equal(home, store.ReadFile(Path.Combine(dir, "Home", "About.yml")).Result.ParentId);

            // An unparsable file cannot be mended, so even a fixing pass reports failure.
            File.WriteAllText(Path.Combine(dir, "Home", "Broken.yml"), "ID: [");
            Assert.False(Validate(true));
        }

        [Fact]
        public void FilesystemStore_ARenamedItemsDescendantsFollowIt()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rename-" + Guid.NewGuid().ToString("N"))).FullName;
            var spec = new FilesystemTreeSpec { Name = "home", Path = ItemPath.FromPathString("/r"), PhysicalPath = dir, MaxRelativePathLength = 120 };
            var store = new FilesystemTreeDataStore(new YamlSerializationFormatter(), NullLoggerFactory.Instance);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            // Writes the chain a/b/c, each item parented to the one above. Initialize then loads
            // the spec so that GetItems can return these items.
            foreach (var item in new[] { Item("/r/a", a, Guid.Empty), Item("/r/a/b", b, a), Item("/r/a/b/c", c, b) })
                store.WriteFile(item, spec, null).Wait();
            store.Initialize(new[] { spec }, CancellationToken.None).Wait();

            var existing = store.GetItems(spec).Single(i => i.Id == a);
            // Writing a with the path /r/z over its existing entry renames it. The asserts show
            // that b and c move under the new folder and that their stored paths change too.
            store.WriteItem(Item("/r/z", a, Guid.Empty), existing, spec, CancellationToken.None).Wait();

            // Exactly three files remain, all under r/z, so nothing is left under r/a.
            Assert.Equal(new[] { "r/z.yml", "r/z/b.yml", "r/z/b/c.yml" }, Directory.GetFiles(dir, "*.yml", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f).Replace('\\', '/')).OrderBy(f => f));
            Assert.Equal("/r/z/b/c", store.ReadFile(Path.Combine(dir, "r", "z", "b", "c.yml")).Result.Path.ToPathString());
        }

        [Fact]
        public void RolePredicate_MatchesTheDomainIgnoringCase_AndTheNameByPattern()
        {
            var predicate = new RolePredicateConfiguration(new[] { new RolePredicateItem { Domain = "sitecore", Pattern = "^Site " } }, true);
            bool Includes(string role) => predicate.Includes(new SerializedRoleData(role, new string[0], null));

            // The domain, the part before the backslash, matches regardless of case. The pattern
            // '^Site ' is then tested against the role name after the backslash.
            Assert.True(Includes("Sitecore\\Site Editors"));
            Assert.False(Includes("extranet\\Site Editors"));
            Assert.False(Includes("sitecore\\Author"));
            // An unbalanced '(' is not a valid regex, and Validate reports it as
            // InvalidConfigurationException.
            Assert.Throws<Sitecore.DevEx.Configuration.InvalidConfigurationException>(() => new RolePredicateItem { Domain = "sitecore", Pattern = "(" }.Validate());
        }
    }
}
