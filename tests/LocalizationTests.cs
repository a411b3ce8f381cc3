/*
 * Tests LocalizationManager, Character name lookup and CharacterView against en and es string
 * tables named Game and Chars, which the constructor sets up. The manager built by Manager holds
 * three variable groups (game, UI and character), each with one LocalizedString variable. On Awake
 * it restores a locale saved in PlayerPrefs, and SelectLocale switches locale by code or index,
 * saves the choice and raises onLocaleChanged. Callers can also repoint variables at other table
 * entries. Tests read localized values only after an Engine.Step that follows a locale switch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PellaNix.Dialogue;
using PellaNix.Localization;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Xunit;
using Yarn.Unity;

public class LocalizationTests
{
    public LocalizationTests()
    {
        Engine.Reset();
        // A unique temp folder per test, so persistent files never carry over between tests.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "h5-loc-" + Guid.NewGuid().ToString("N"));
        // en is added first and es second, so locale index 0 is en and 1 is es, matching the index
        // values the tests save and expect.
        LocalizationSettings.AddTable("en", "Game", ("coin", "Coin"), ("key", "Key"));
        LocalizationSettings.AddTable("es", "Game", ("coin", "Moneda"), ("key", "Llave"));
        LocalizationSettings.AddTable("en", "Chars", ("ana", "Ann"), ("bob", "Bob"));
        LocalizationSettings.AddTable("es", "Chars", ("ana", "Ana"), ("bob", "Roberto"));
    }

    /// <summary>
    /// Creates a group with a single variable name mapped to one table entry.
    /// </summary>
    static VariablesGroupAsset Group(string name, string table, string entry)
    {
        var g = ScriptableObject.CreateInstance<VariablesGroupAsset>();
        g[name] = new LocalizedString(table, entry);
        return g;
    }

    /// <summary>
    /// save goes to the non-public loadAndSaveLocale. item and title point at Game/coin, and
    /// character at Chars/ana.
    /// </summary>
    static LocalizationManager Manager(bool save = true)
    {
        LocalizationManager m = null;
        Engine.Build(() =>
        {
            m = new GameObject("Localization").AddComponent<LocalizationManager>();
            Engine.Set(m, "loadAndSaveLocale", save);
            m.gameVariables = Group("item", "Game", "coin");
            m.UIVariables = Group("title", "Game", "coin");
            m.characterVariables = Group("character", "Chars", "ana");
        });
        return m;
    }

    static string Selected => LocalizationSettings.SelectedLocale.Identifier.Code;

    [Fact]
    public void AwakeSwitchesToTheSavedLocaleAndASecondManagerRemovesOnlyItself()
    {
        PlayerPrefs.SetString("currentLocale", "es");
        PlayerPrefs.SetInt("currentLocaleIndex", 1);
        var m = Manager();
        var go = new GameObject("Other");
        var other = go.AddComponent<LocalizationManager>();
        // With both keys saved and loading on, Awake selects es and records index 1.
        Engine.Step();

        Assert.Equal("es", Selected);
        Assert.Equal("es", m.currentLocale);
        Assert.Equal(1, Engine.Get<int>(m, "currentLocaleIndex"));
        Assert.Same(m, LocalizationManager._Instance);
        // The second manager is destroyed but its GameObject remains, and _Instance stays m.
        Assert.True(other == null);
        Assert.True(go != null);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void AwakeKeepsTheSelectedLocaleUnlessBothKeysAreSavedAndLoadingIsOn(bool save, bool withIndex)
    {
        PlayerPrefs.SetString("currentLocale", "es");
        if (withIndex) PlayerPrefs.SetInt("currentLocaleIndex", 1);
        var m = Manager(save);
        Engine.Run(0.1f);

        // Either flag missing keeps en: loading off with both keys saved, or loading on with only
        // the code key.
        Assert.Equal("en", Selected);
        Assert.Equal("en", m.currentLocale);
        Assert.Equal(0, Engine.Get<int>(m, "currentLocaleIndex"));
    }

    [Fact]
    public void SelectLocaleByCodeAndIndexSwitchesRaisesAndSaves()
    {
        var m = Manager();
        var changes = new List<(string, int)>();
        m.onLocaleChanged.AddListener((code, index) => changes.Add((code, index)));

        m.SelectLocale("es");
        Engine.Step();
        // After the step, the game variable already reads the es entry.
        Assert.Equal("Moneda", m.GetLocalizedVariable(VariableType.Game, "item"));
        m.SelectLocale(0);
        Engine.Step();

        Assert.Equal("en", Selected);
        // Each switch raises its code and index once and stores both PlayerPrefs keys.
        Assert.Equal(new[] { ("es", 1), ("en", 0) }, changes);
        Assert.Equal("en", PlayerPrefs.GetString("currentLocale"));
        Assert.Equal(0, PlayerPrefs.GetInt("currentLocaleIndex", -1));
    }

    [Fact]
    public void SelectLocaleIgnoresUnknownCodesAndRequestsDuringASwitch()
    {
        var m = Manager();
        int changes = 0;
        m.onLocaleChanged.AddListener((_, _) => changes++);

        // fr has no table and is ignored. es starts a switch, and en, requested before any step,
        // is dropped rather than queued, so only one change event fires and es stays selected.
        m.SelectLocale("fr");
        m.SelectLocale("es");
        m.SelectLocale("en");
        Engine.Run(0.1f);

        Assert.Equal("es", Selected);
        Assert.Equal(1, changes);
    }

    [Fact]
    public void VariablesPointAtOtherEntriesAndTablesAndFollowTheLocale()
    {
        var m = Manager();
        // SetTableEntry by name repoints item at Game/key. The LocalizationStringRef form also
        // changes the table, here to Chars/bob.
        m.SetTableEntry(VariableType.Game, "item", "key");
        m.SetTableEntry(new LocalizationStringRef { type = VariableType.UI, variableName = "title", localizedString = new LocalizedString("Chars", "bob") });
        m.SetVariable(VariableType.Char, "character", new LocalizedString("Game", "bob"));

        Assert.Equal("Key", m.GetLocalizedVariable(VariableType.Game, "item"));
        Assert.Equal("Bob", m.GetLocalizedVariable(VariableType.UI, "title"));
        m.SelectLocale("es");
        Engine.Step();
        // Repointed variables follow the selected locale once the switch has run.
        Assert.Equal("Llave", m.GetLocalizedVariable(VariableType.Game, "item"));
        Assert.Equal("Roberto", m.GetLocalizedName("character"));
    }

    [Fact]
    public void UnknownVariablesAndGroupsThrow()
    {
        var m = Manager();

        // A character name with no variable throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => m.GetLocalizedName("nobody"));
        // An undefined VariableType value finds no group and throws NullReferenceException.
        Assert.Throws<NullReferenceException>(() => m.SetTableEntry((VariableType)7, "item", "key"));
    }

    [Fact]
    public void CharacterNamesAreLocalizedOnlyWithAManagerAndAnEntry()
    {
        var ana = new Character { name = "Plain Ana", localizedName = new LocalizedString("Chars", "ana") };
        var bob = new Character { name = "Plain Bob", localizedName = new LocalizedString() };
        // With no manager yet, GetName returns the plain name.
        Assert.Equal("Plain Ana", ana.GetName());

        Manager();

        // Once a manager exists, Ana's table entry gives Ann. Bob, with an empty LocalizedString,
        // keeps his plain name.
        Assert.Equal("Ann", ana.GetName());
        Assert.Equal("Plain Bob", bob.GetName());
    }

    [Fact]
    public void CharacterViewSetsTheCharacterVariableToTheSpeakersName()
    {
        var m = Manager();
        DialogueRunner runner = null;
        Engine.Build(() =>
        {
            var go = new GameObject("Dialogue");
            runner = go.AddComponent<DialogueRunner>();
            // Characters maps the speaker name bob to a character whose localized name is
            // Chars/bob.
            go.AddComponent<Characters>().characters["bob"] = new Character { name = "B", localizedName = new LocalizedString("Chars", "bob") };
            go.AddComponent<DialogueManager>();
            var view = go.AddComponent<CharacterView>();
            Engine.Set(view, "nameMode", CharacterView.NameMode.InLabel);
            runner.dialogueViews = new DialogueViewBase[] { view };
        });
        // A one-node script whose single line is spoken by bob.
        runner.SetScript("title: Start\n---\nbob: Hi\n===\n");
        Engine.Step();
        m.SelectLocale("es");
        Engine.Step();

        runner.StartDialogue("Start");

        // After switching to es and starting the dialogue, the character variable holds Roberto,
        // the speaker's localized name.
        Assert.Equal("Roberto", m.GetLocalizedVariable(VariableType.Char, "character"));
    }
}
