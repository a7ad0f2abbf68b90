/*
 * Exercises the settings model's edit transactions and lookups. It covers BeginEdit on a company
 * and on the employee settings, rollback through the root's CancelEdit, committing with EndEdit
 * and a nested per-hotkey edit. It also checks that CurrentCompany switches with CurrentCompanyID
 * and how OverviewLayoutSetting maps a waiting-caller count to a colour. Each test builds a fresh
 * tree from LoadedSettings, so no state carries over between them.
 */
using Communicator.Services.DTO;
using Models.Settings;
using Xunit;

namespace Communicator.Tests.Models
{
    public class SettingsEditTests
    {
        /// <summary>
        /// Extension 201 is set through CurrentCompany while the ID is 5, so it belongs to company
        /// 5. The single F5 hotkey is the baseline the edit tests restore to.
        /// </summary>
        private static CommunicatorSetting LoadedSettings()
        {
            var settings = new CommunicatorSetting(SettingGroup.NewGroup("Root"), null);
            settings.EmployeeSetting.CurrentCompanyID = 5;
            settings.CurrentCompany.Extension = 201;
            settings.EmployeeSetting.AddHotkey(new Hotkey(null) { Type = "Answer", Key = "F5" });
            return settings;
        }

        [Fact]
        public void CancelAfterBeginEditRestoresTheWholeTree()
        {
            var settings = LoadedSettings();
            settings.CurrentCompany.BeginEdit();
            settings.EmployeeSetting.BeginEdit();

            settings.CurrentCompany.Extension = 301;
            settings.CurrentCompany.AddQueueWindow(new QueueWindow(null, null) { Queue = 600 });
            settings.EmployeeSetting.Hotkeys[0].Key = "F6";
            settings.EmployeeSetting.Language = "en-US";
            // CancelEdit is called on the root only. The asserts still expect both subtrees that
            // called BeginEdit to roll back, including the added queue window and the key changed
            // inside the Hotkeys collection.
            settings.CancelEdit();

            Assert.Equal(201, settings.CurrentCompany.Extension);
            Assert.Empty(settings.CurrentCompany.QueueWindows);
            Assert.Equal("F5", Assert.Single(settings.EmployeeSetting.Hotkeys).Key);
            Assert.Null(settings.EmployeeSetting.Language);
        }

        [Fact]
        public void EndEditKeepsTheEditsAndANestedCancelOnlyUndoesItsOwn()
        {
            var settings = LoadedSettings();
            settings.EmployeeSetting.BeginEdit();
            var hotkey = settings.EmployeeSetting.Hotkeys[0];
            hotkey.BeginEdit();
            hotkey.Key = "F7";
            hotkey.CancelEdit();
            settings.EmployeeSetting.Language = "da-DK";
            settings.EmployeeSetting.EndEdit();
            // EndEdit already committed the language, so this root CancelEdit leaves "da-DK". The
            // hotkey's own CancelEdit had restored F5 before that.
            settings.CancelEdit();

            Assert.Equal("F5", hotkey.Key);
            Assert.Equal("da-DK", settings.EmployeeSetting.Language);
        }

        [Fact]
        public void CurrentCompanyFollowsTheEmployeesCurrentCompany()
        {
            var settings = LoadedSettings();
            // Company 6 has no stored values, so its Extension reads null. Switching back to 5
            // shows that company 5's values were kept.
            settings.EmployeeSetting.CurrentCompanyID = 6;
            Assert.Null(settings.CurrentCompany.Extension);
            settings.EmployeeSetting.CurrentCompanyID = 5;
            Assert.Equal(201, settings.CurrentCompany.Extension);
        }

        [Fact]
        public void QueueColorCodeIsTheRangeHoldingTheWaitingCallersRedFirst()
        {
            // Green 0–2 and Yellow 2–4 overlap at 2, and 2 comes out Yellow, so the later colour
            // is checked before Green. 40 is at or above RedFrom 5 and gives Red; -1 lies in no
            // range and gives null.
            var codes = new global::ViewModels.OverviewLayoutSetting(SettingGroup.NewGroup("Overview"), null) { GreenFrom = 0, GreenTo = 2, YellowFrom = 2, YellowTo = 4, RedFrom = 5 };
            Assert.Equal("Green", codes.ColorCode(1));
            Assert.Equal("Yellow", codes.ColorCode(2));
            Assert.Equal("Red", codes.ColorCode(40));
            Assert.Null(codes.ColorCode(-1));
        }
    }
}
