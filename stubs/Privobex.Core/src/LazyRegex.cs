// Replacement for the maker's core library: only the members this product calls.
using System.Text.RegularExpressions;

namespace Privobex;

/// <summary>A regular expression built on first use.</summary>
public sealed class LazyRegex
{
    private readonly Lazy<Regex> regex;

    public LazyRegex(string pattern) : this(pattern, RegexOptions.None)
    {
    }

    public LazyRegex(string pattern, RegexOptions options)
    {
        this.regex = new Lazy<Regex>(() => new Regex(pattern, options));
    }

    public Regex Value => this.regex.Value;

    public Match Match(string input) => this.Value.Match(input);
    public Match Match(string input, int startat) => this.Value.Match(input, startat);
    public MatchCollection Matches(string input) => this.Value.Matches(input);
    public bool IsMatch(string input) => this.Value.IsMatch(input);
    public string Replace(string input, string replacement) => this.Value.Replace(input, replacement);
    public string Replace(string input, MatchEvaluator evaluator) => this.Value.Replace(input, evaluator);
    public string[] Split(string input) => this.Value.Split(input);

    public static implicit operator Regex(LazyRegex lazyRegex) => lazyRegex?.Value;
}
