using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZaltaNix.Models;

/// <summary>
/// Stores survey answers using their survey.js native data shapes:
/// scalar values as CLR primitives (string, double, int, bool), checkbox
/// answers as <see cref="List{T}"/> of selected value strings, multipletext
/// answers as <see cref="Dictionary{TKey,TValue}"/>, matrix answers as a
/// single <see cref="Dictionary{TKey,TValue}"/> (row → selected value),
/// matrixdropdown answers as a nested <see cref="Dictionary{TKey,TValue}"/>
/// (row → column → value), and signatures as raw image bytes. Matrixdynamic
/// answers hold a mutable <see cref="List{T}"/> of row dictionaries.
/// </summary>
public class FormAnswers
{
    private readonly Dictionary<string, object?> _storage = new();

    public FormAnswers(IEnumerable<FormQuestionData> questions)
    {
        InitializeDefaults(questions);
    }

    public FormAnswers(IEnumerable<FormQuestionData> questions, Dictionary<string, object?> existing) : this(questions)
    {
        // Existing values overwrite the defaults after they are created, so a stored value of a
        // different shape replaces the empty container and the typed getters then fall back to
        // their empty results.
        foreach (var (name, value) in existing)
            _storage[name] = value;
    }

    /// <summary>
    /// Pre-populates empty containers for the composite question types so the
    /// get-set methods can mutate them in place.
    /// </summary>
    private void InitializeDefaults(IEnumerable<FormQuestionData> questions)
    {
        foreach (var q in questions)
        {
            // Composite types get an empty container so setters can mutate it in place; every
            // other type, including text and numbers, starts as null and therefore counts as
            // unanswered.
            _storage[q.Name] = q.Type switch
            {
                FormQuestionType.Boolean => false,
                FormQuestionType.Checkbox => new List<string>(),
                FormQuestionType.Ranking => new List<string>(),
                FormQuestionType.Tagbox => new List<string>(),
                FormQuestionType.Multipletext => new Dictionary<string, string>(),
                FormQuestionType.Matrix => new Dictionary<string, string>(),
                FormQuestionType.Matrixdropdown => new Dictionary<string, Dictionary<string, string>>(),
                FormQuestionType.Matrixdynamic => InitMatrixDynamic(q),
                _ => null
            };
        }
    }

    private static object InitMatrixDynamic(FormQuestionData q)
    {
        // Without a Matrixdynamic configuration the question starts with two empty rows.
        int rowCount = q.Configuration is FormQuestionConfiguration.Matrixdynamic m ? m.RowCount : 2;
        // Each row gets its own dictionary; the Select ensures rows are separate instances so
        // editing one cell never affects another row.
        return Enumerable.Range(0, rowCount).Select(_ => new Dictionary<string, string>()).ToList();
    }

    // ── Presence ─────────────────────────────────────────────────────────────

    /// <summary>True when <paramref name="name"/> has a non-empty answer (a
    /// missing entry, an empty string/array/object, or a composite node with no
    /// values all count as unanswered).</summary>
    public bool HasAnswer(string name)
    {
        if (!_storage.TryGetValue(name, out var raw) || raw is null)
            return false;

        return raw switch
        {
            string s => !string.IsNullOrEmpty(s),
            List<string> list => list.Count > 0,
            int or bool or double => true,
            byte[] bytes => bytes.Length > 0,
            Dictionary<string, string> dict => dict.Count > 0,
            Dictionary<string, Dictionary<string, string>> nested => nested.Count > 0,
            List<Dictionary<string, string>> rows => rows.Count > 0,
            JsonNode node => NodeHasAnswer(node),
            _ => false
        };
    }

    /// <summary>Checks a raw JSON node: non-empty array, non-empty object, a
    /// non-empty string, or any other non-null primitive.</summary>
    private static bool NodeHasAnswer(JsonNode? node) => node switch
    {
        JsonArray arr => arr.Count > 0,
        JsonObject obj => obj.Count > 0,
        JsonValue val when val.GetValueKind() == JsonValueKind.String =>
            !string.IsNullOrEmpty(val.GetValue<string?>()),
        JsonValue val => val.GetValueKind() is not JsonValueKind.Null,
        _ => false
    };

    // ── Scalars ──────────────────────────────────────────────────────────────

    public bool GetBoolean(string name) =>
        _storage.TryGetValue(name, out var v) && v is bool b ? b : false;

    public void SetBoolean(string name, bool value) => _storage[name] = value;

    public string GetString(string name) =>
        _storage.TryGetValue(name, out var v) && v is string s ? s : string.Empty;

    /// <summary>
    /// Empty text is stored as null so HasAnswer reports the question unanswered and the submission
    /// leaves it out.
    /// </summary>
    public void SetString(string name, string? value) =>
        _storage[name] = string.IsNullOrEmpty(value) ? null : value;

    public int? GetInt(string name) =>
        _storage.TryGetValue(name, out var v) && v is int i ? i : null;

    public void SetInt(string name, int? value) => _storage[name] = value;

    public double? GetDouble(string name) =>
        _storage.TryGetValue(name, out var v) && v is double d ? d : null;

    public void SetDouble(string name, double? value) => _storage[name] = value;

    // ── Checkbox array ───────────────────────────────────────────────────────

    public List<string> GetArray(string name) =>
        _storage.TryGetValue(name, out var v) && v is List<string> list
            ? list
            : new List<string>();

    public void SetArray(string name, List<string> value) => _storage[name] = value;

    public void ToggleChoice(string name, string choice)
    {
        // GetArray returns the stored list itself, so the toggle edits it in place; when nothing
        // was stored it returns a fresh list, which the assignment below then keeps.
        var current = GetArray(name);
        if (current.Contains(choice))
            current.Remove(choice);
        else
            current.Add(choice);
        // Needed only when GetArray returned a new list; for an existing list it re-stores the
        // same instance.
        _storage[name] = current;
    }

    // ── Multipletext ─────────────────────────────────────────────────────────

    public string GetMultipletextItem(string questionName, string itemName) =>
        _storage.TryGetValue(questionName, out var v) && v is Dictionary<string, string> dict
            && dict.TryGetValue(itemName, out var s)
            ? s
            : string.Empty;

    public void SetMultipletextItem(string questionName, string itemName, string value)
    {
        Dictionary<string, string> dict;
        if (_storage.TryGetValue(questionName, out var v) && v is Dictionary<string, string> existing)
            dict = existing;
        else
        {
            dict = [];
            _storage[questionName] = dict;
        }

        if (string.IsNullOrEmpty(value))
            dict.Remove(itemName);
        else
            dict[itemName] = value;
    }

    // ── Matrix ───────────────────────────────────────────────────────────────

    /// <summary>Returns the selected column value for a matrix <paramref name="row"/>,
    /// or <see cref="string.Empty"/> when none is selected.</summary>
    public string GetMatrixRow(string questionName, string row) =>
        _storage.TryGetValue(questionName, out var v) && v is Dictionary<string, string> dict
            && dict.TryGetValue(row, out var s)
            ? s
            : string.Empty;

    /// <summary>Selects <paramref name="value"/> (a column value) for a matrix
    /// <paramref name="row"/>; an empty value clears the row.</summary>
    public void SetMatrixRow(string questionName, string row, string value)
    {
        Dictionary<string, string> dict;
        if (_storage.TryGetValue(questionName, out var v) && v is Dictionary<string, string> existing)
            dict = existing;
        else
        {
            dict = [];
            _storage[questionName] = dict;
        }

        if (string.IsNullOrEmpty(value))
            dict.Remove(row);
        else
            dict[row] = value;
    }

    // ── Matrixdropdown ───────────────────────────────────────────────────────

    /// <summary>Returns the value for a (<paramref name="row"/>,
    /// <paramref name="column"/>) cell, or <see cref="string.Empty"/> when unset.</summary>
    public string GetMatrixDropdownCell(string questionName, string row, string column) =>
        _storage.TryGetValue(questionName, out var v)
            && v is Dictionary<string, Dictionary<string, string>> grid
            && grid.TryGetValue(row, out var rowDict)
            && rowDict.TryGetValue(column, out var s)
            ? s
            : string.Empty;

    /// <summary>Sets the value for a (<paramref name="row"/>,
    /// <paramref name="column"/>) cell; an empty value clears that cell.</summary>
    public void SetMatrixDropdownCell(string questionName, string row, string column, string value)
    {
        Dictionary<string, Dictionary<string, string>> grid;
        if (_storage.TryGetValue(questionName, out var v) && v is Dictionary<string, Dictionary<string, string>> existing)
            grid = existing;
        else
        {
            grid = [];
            _storage[questionName] = grid;
        }

        // The row dictionary is created on first use; clearing the last cell removes the row
        // dictionary again, so the question counts as answered only while a row holds a value.
        if (!grid.ContainsKey(row))
            grid[row] = [];

        if (string.IsNullOrEmpty(value))
        {
            grid[row].Remove(column);
            if (grid[row].Count == 0) grid.Remove(row);
        }
        else
            grid[row][column] = value;
    }

    // ── Matrixdynamic ────────────────────────────────────────────────────────

    /// <summary>Returns the current row list; each row maps column name to its
    /// string value.</summary>
    public List<Dictionary<string, string>> GetMatrixDynamicRows(string questionName) =>
        _storage.TryGetValue(questionName, out var v) && v is List<Dictionary<string, string>> rows
            ? rows
            : [];

    public string GetMatrixDynamicCell(string questionName, int rowIndex, string column)
    {
        var rows = GetMatrixDynamicRows(questionName);
        // A negative index is not guarded here and makes the list indexer throw.
        return rowIndex < rows.Count && rows[rowIndex].TryGetValue(column, out var s) ? s : string.Empty;
    }

    public void SetMatrixDynamicCell(string questionName, int rowIndex, string column, string value)
    {
        List<Dictionary<string, string>> rows;
        if (_storage.TryGetValue(questionName, out var v) && v is List<Dictionary<string, string>> existing)
            rows = existing;
        else
        {
            rows = [];
            _storage[questionName] = rows;
        }

        while (rows.Count <= rowIndex) rows.Add([]);
        if (string.IsNullOrEmpty(value)) rows[rowIndex].Remove(column);
        else rows[rowIndex][column] = value;
    }

    public void AddMatrixDynamicRow(string questionName)
    {
        // If no row list is stored, GetMatrixDynamicRows returns a new empty list, so the
        // assignment below is what stores the first row.
        var rows = GetMatrixDynamicRows(questionName);
        rows.Add([]);
        _storage[questionName] = rows;
    }

    public void RemoveMatrixDynamicRow(string questionName, int rowIndex)
    {
        var rows = GetMatrixDynamicRows(questionName);
        // Out-of-range indexes are ignored rather than thrown.
        if (rowIndex < 0 || rowIndex >= rows.Count) return;
        rows.RemoveAt(rowIndex);
        _storage[questionName] = rows;
    }

    // ── Signature ────────────────────────────────────────────────────────────

    /// <summary>Returns the raw image bytes captured for a signature
    /// question, or <c>null</c> when nothing has been drawn.</summary>
    public byte[]? GetSignature(string name) =>
        _storage.TryGetValue(name, out var v) && v is byte[] bytes ? bytes : null;

    public void SetSignature(string name, byte[] data) => _storage[name] = data;

    /// <summary>
    /// Seeds the container from a previously-stored survey.js results JSON
    /// string. Values are mapped to their native shapes — string → string,
    /// number → int/double, bool → bool, string[] → a mutable
    /// <see cref="List{T}"/>, a flat string object → <see cref="Dictionary{
    /// TKey,TValue}"/>, and anything else is kept as its raw
    /// <see cref="JsonNode"/>. Empty nodes and empty strings are skipped so they
    /// read back as unanswered.
    /// </summary>
    public void ApplyStoredResponses(string json)
    {
        // Parse throws on malformed JSON; a non-object root is ignored without changing anything.
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.ValueKind != JsonValueKind.Object)
            return;
        foreach (var prop in doc.RootElement.EnumerateObject())
            ApplyStoredValue(prop.Name, prop.Value);
    }

    private void ApplyStoredValue(string name, JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.String:
                // Empty strings are skipped entirely rather than stored as null, so an existing
                // default for that name is left in place.
                var s = value.GetString();
                if (!string.IsNullOrEmpty(s))
                    SetString(name, s);
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                SetBoolean(name, value.GetBoolean());
                break;
            case JsonValueKind.Number:
                // Whole numbers that fit in 32 bits become int and everything else becomes double,
                // so a stored 3 reads back through GetInt and 3.5 only through GetDouble; each
                // getter returns null for the other type.
                if (value.TryGetInt32(out var i)) SetInt(name, i);
                else if (value.TryGetDouble(out var d)) SetDouble(name, d);
                break;
            case JsonValueKind.Array:
                // An empty array counts as a string array, produces an empty list and is then
                // skipped, so it reads back as unanswered rather than as a raw node.
                if (IsStringArray(value))
                {
                    var list = new List<string>();
                    foreach (var item in value.EnumerateArray())
                    {
                        var str = item.GetString();
                        // Empty strings inside a choice array are dropped; if none remain the
                        // question keeps whatever value it already had.
                        if (str is { Length: > 0 }) list.Add(str);
                    }
                    if (list.Count > 0) SetArray(name, list);
                }
                else
                    KeepRaw(name, value);
                break;
            case JsonValueKind.Object:
                // An object whose values are all strings becomes a flat dictionary, which matches
                // the multipletext and matrix shapes; mixed or nested objects, such as
                // matrixdropdown rows, stay as JsonNode and are not reachable through the typed
                // getters.
                if (IsStringMap(value))
                {
                    var dict = new Dictionary<string, string>();
                    foreach (var prop in value.EnumerateObject())
                        dict[prop.Name] = prop.Value.GetString() ?? string.Empty;
                    if (dict.Count > 0)
                        _storage[name] = dict;
                }
                else
                    KeepRaw(name, value);
                break;
        }
    }

    private static bool IsStringArray(JsonElement value)
    {
        foreach (var item in value.EnumerateArray())
            if (item.ValueKind != JsonValueKind.String)
                return false;
        return true;
    }

    private static bool IsStringMap(JsonElement value)
    {
        foreach (var prop in value.EnumerateObject())
            if (prop.Value.ValueKind != JsonValueKind.String)
                return false;
        return true;
    }

    private void KeepRaw(string name, JsonElement value)
    {
        // The element is re-parsed from its raw text because a JsonElement is tied to the
        // JsonDocument disposed at the end of ApplyStoredResponses; the JsonNode outlives it.
        var node = JsonNode.Parse(value.GetRawText());
        // Only a non-empty node is kept as an answer, so an empty result stays
        // absent from the container.
        if (NodeHasAnswer(node))
            _storage[name] = node;
    }

    /// <summary>Projects the answers into a string-keyed dictionary mirroring
    /// survey.js's own results JSON object (string, number, bool, List{T}
    /// of strings, nested dictionaries, a base64 string for a drawn
    /// signature, or a raw JsonNode for composite shapes). Unset entries
    /// are left out.</summary>
    public Dictionary<string, object> ToSubmissionDictionary()
    {
        var dict = new Dictionary<string, object>();
        foreach (var (key, raw) in _storage)
        {
            // Null entries are skipped, so a question initialised to null or cleared through
            // SetString never appears in the submission, while an unanswered Boolean still appears
            // as false.
            if (raw is null) continue;
            // A drawn signature is sent as a base64 string because byte arrays are not a survey.js
            // results shape; every other value passes through as stored, so mutable lists and
            // dictionaries are shared with the container rather than copied.
            dict[key] = raw switch
            {
                byte[] bytes => Convert.ToBase64String(bytes),
                _ => raw
            };
        }
        return dict;
    }

}

public record FormChoiceData(string Value, string Text);
public record FormMultipleTextItem(string Name, string Title, string Placeholder, bool IsRequired);
