/*
 * Checks text against two sets of regular-expression rules, a bad set and a good set, loaded from
 * semicolon-separated text assets for the current language. A rule starting with a letter, or with
 * ^ and a letter, is grouped under that letter and tried only on words that start with it; all
 * other rules are tried on every word. CheckPhrase splits a phrase into tokens, normalizes each
 * one with PrepareWord, and rejects the first token that matches a bad rule and no good rule.
 * FilterBazar uses this to mask rejected tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

class Antimat
{
    private readonly Dictionary<char, List<string>> _goodDict = new Dictionary<char, List<string>>();
    private readonly List<string> _goodList = new List<string>();
    private readonly Dictionary<char, List<string>> _badDict = new Dictionary<char, List<string>>();
    private readonly List<string> _badList = new List<string>();

    /// <summary>
    /// Rules load here. A further Load call appends them again, because the collections are never
    /// cleared.
    /// </summary>
    public Antimat()
    {
        Constructor();
    }

    public void Load()
    {
        var gooduTextAsset = (TextAsset)Resources.Load("Data/Antimat/" + NativePlugin.GetLanguage() + "/good");
        var badTextAsset = (TextAsset)Resources.Load("Data/Antimat/" + NativePlugin.GetLanguage() + "/bad");

        string goodString = string.Empty;
        string badString = string.Empty;

        if (gooduTextAsset != null)
        {
            goodString = gooduTextAsset.text;
        }
        if (badTextAsset != null)
        {
            badString = badTextAsset.text;
        }
        Resources.UnloadAsset(badTextAsset);
        Resources.UnloadAsset(gooduTextAsset);

        var timer = new System.Diagnostics.Stopwatch();
        timer.Start();

        // A missing asset leaves an empty string, whose Split yields one empty entry that
        // LoadRules skips.
        var goods = goodString.Split(new[] { ';' });
        LoadRules(goods, _goodDict, _goodList);

        var bads = badString.Split(new[] { ';' });
        LoadRules(bads, _badDict, _badList);

        timer.Stop();
    }

    private static void LoadRules(IEnumerable<string> words, Dictionary<char, List<string>> wordDict, List<string> wordList)
    {
        foreach (string word in words)
        {
            string w = word.Trim();

            if (w.Length == 0)
                continue;

            // For example, "^ab" is filed under 'a', while "[xy]z" goes into the list tried on
            // every word.
            char firstChar = '\0';
            if (char.IsLetter(w[0]))
                firstChar = w[0];
            else if (w.Length > 1 && w[0] == '^' && char.IsLetter(w[1]))
                firstChar = w[1];
            else
            {
                wordList.Add(w);
                continue;
            }

            List<string> clist;
            if (!wordDict.TryGetValue(firstChar, out clist))
            {
                clist = new List<string>();
                wordDict.Add(firstChar, clist);
            }
            clist.Add(w);
        }
    }

    private void Constructor()
    {
        Load();
    }

    /// <summary>
    /// Makes up to six passes, each replacing every occurrence of the first rejected token with
    /// subst. If a final check still rejects the text, the unfilterable string is returned instead
    /// of partly masked text.
    /// </summary>
    public string FilterBazar(string s, string subst = "***", string unfilterable = "??????????")
    {
        string outWord;
        for (int i = 5; i >= 0; i--)
        {
            bool accepted = CheckPhrase(s, out outWord);
            if (!accepted)
                s = s.Replace(outWord, subst);
            else
            {
                break;
            }
        }
        bool accepted2 = CheckPhrase(s, out outWord);
        return accepted2 ? s : unfilterable;
    }

    public bool CheckPhrase(string phrase, out string matWord)
    {
        matWord = string.Empty;

        string[] all = PreparePhraze(phrase);

        if (all.Length > 0)
        {
            foreach (string word in all)
            {
                if (!CheckWord(word))
                {
                    matWord = word;
                    return false;
                }
            }
        }
        return true;

    }

    /// <summary>
    /// Returns true when the word is acceptable: either no bad rule matches, or a bad rule matches
    /// but a good rule also matches. Dictionary rules are looked up by the prepared word's first
    /// character.
    /// </summary>
    private bool CheckWord(string word)
    {
        word = PrepareWord(word);
        if (word.Length == 0)
            return true;

        char chr = word[0];

        bool inBadList = CheckRegexps(word, _badList, true);
        if (inBadList && _badDict.ContainsKey(chr))
            inBadList &= CheckRegexps(word, _badDict[chr], true);
        if (!inBadList)
            inBadList |= CheckRegexps(word, _goodList, false);
        if (!inBadList && _goodDict.ContainsKey(chr))
            inBadList |= CheckRegexps(word, _goodDict[chr], false);
        return inBadList;
    }

    private string[] PreparePhraze(string phrase)
    {
        phrase = Regex.Replace(phrase, @"[""\-+.,*?()]", string.Empty);
        phrase = Regex.Replace(phrase, @"[!:_]", " ");

        string temp = string.Empty;
        string[] tmpWords = phrase.Split(new[] { ' ' });
        var words = new List<string>();

        foreach (string word in tmpWords)
        {
            // Tokens shorter than three characters that fail this pattern are joined with their
            // neighbours, so "a b cde" becomes "ab" and "cde". The pattern is unanchored, so it
            // succeeds anywhere within the token.
            if (word.Length < 3 && !Regex.Match(word, @"(а[х]?)|(в)|([вмт]ы)|(д[ао])|(же)|(за)").Success)
                temp += word;
            else
            {
                if (!string.IsNullOrEmpty(temp))
                {
                    words.Add(temp);
                    temp = string.Empty;
                }
                words.Add(word);
            }
        }

        if (!string.IsNullOrEmpty(temp))
            words.Add(temp);

        return words.ToArray();
    }

    private string PrepareWord(string word)
    {
        word = word.ToLower();
        word = word.Trim();

        // Entity forms are replaced first because a later step strips & and #.
        word = Regex.Replace(word, @"&[Ee][Uu][Mm][Ll];", "е");
        word = Regex.Replace(word, @"&#203;", "е");
        word = Regex.Replace(word, @"&[Cc][Ee][Nn][Tt];", "с");
        word = Regex.Replace(word, @"&#162;", "с");
        word = Regex.Replace(word, @"&#120;", "х");
        word = Regex.Replace(word, @"&#121;", "у");
        word = Regex.Replace(word, @"\|/\|", "и");

        word = ChrTran(word, "gcxyaeopkhbtmnu", "дсхуаеоркнвтмпи");
        word = ChrTran(word, "036", "озб");
        word = ChrTran(word, "ёdiz", "едиз");

        word = Regex.Replace(word, @"3[.,]14[\d]{0,}", "пи");
        word = Regex.Replace(word, @"2[.,]72", "е");
        // Inside this class the span from the double quote to the plus sign is a range, so &, #, '
        // and the other characters between them are removed too.
        word = Regex.Replace(word, @"[""-+;.,*?()]", string.Empty);
        word = Regex.Replace(word, @"[!:_]", " ");
        // Each run of one repeated character collapses to a single character, e.g. "aaab" becomes
        // "ab".
        word = Regex.Replace(word, @"(.)\1+", "$1");

        return word;
    }

    /// <summary>
    /// Returns the opposite of accuse when any rule matches and accuse otherwise, so an empty rule
    /// set yields accuse.
    /// </summary>
    private bool CheckRegexps(string word, IEnumerable<string> regexps, bool accuse)
    {
        if (regexps == null)
            return true;

        return regexps.Any(regexp => Regex.Match(word, regexp).Success) ? !accuse : accuse;
    }

    /// <summary>
    /// Each character of changeThese becomes the character at the same index of intoThese, or is
    /// deleted past its end. The pairs run in order, so a later pair can alter the output of an
    /// earlier one.
    /// </summary>
    public static string ChrTran(string toBeCleaned, string changeThese, string intoThese)
    {
        for (int i = 0; i < changeThese.Length; i++)
        {
            string rep = i < intoThese.Length ? intoThese.Substring(i, 1) : string.Empty;
            toBeCleaned = toBeCleaned.Replace(changeThese.Substring(i, 1), rep);
        }
        return toBeCleaned;
    }
}
