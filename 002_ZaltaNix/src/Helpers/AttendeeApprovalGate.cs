using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Whether the attendee should wait for required event-form answers before the
/// badge / quick actions appear.
/// </summary>
public static class AttendeeApprovalGate
{
    /// <summary>
    /// Same copy the required-field submit warning uses (attendee detail + scan).
    /// </summary>
    public const string RequiredFieldsMessage = "Fill in the required fields before saving.";

    /// <param name="hasEventForm">Resolved event form with file + assigned forms enabled.</param>
    /// <param name="formLoadFinished">False until the load gate resolves.</param>
    /// <param name="requiredCompletion">0…1 of required questions answered; null if none.</param>
    public static bool RequiredQuestionsOpen(
        bool hasEventForm,
        bool formLoadFinished,
        double? requiredCompletion)
    {
        // With a form, answers count as open until loading ends, whatever the completion value.
        if (hasEventForm && !formLoadFinished)
            return true;

        // Null completion means no required questions, so it never keeps the gate open.
        if (requiredCompletion is { } completion && completion < 1.0)
            return true;

        return false;
    }

    public static bool FormStillLoading(bool hasEventForm, bool formLoadFinished)
    {
        return hasEventForm && !formLoadFinished;
    }

    /// <summary>First unanswered required question still visible, or null.</summary>
    public static string? FirstUnansweredRequiredQuestionName(
        IEnumerable<FormQuestionData> questions,
        Func<FormQuestionData, bool> isVisible,
        Func<string?, bool> hasAnswer)
    {
        // Returns the first match in the order given, so the question order decides which name is
        // reported.
        return questions.FirstOrDefault(question =>
            question.IsRequired && isVisible(question) && !hasAnswer(question.Name))?.Name;
    }

    /// <summary>
    /// Fresh lead scan with the form up — do not store yet (backend would
    /// mark the attendee checked-in before answers exist).
    /// </summary>
    public static bool ShouldDiscardUnansweredScan(
        bool isFromProviderScan,
        bool formSubmitted,
        bool hasEventForm,
        bool formLoadFinished,
        double? requiredCompletion,
        bool formHasRequiredQuestions)
    {
        // Only provider scans on an unsubmitted event form are candidates for discarding.
        if (!isFromProviderScan || formSubmitted || !hasEventForm)
            return false;

        // Discards while the form is still loading, since required answers cannot yet be known.
        if (!formLoadFinished)
            return true;

        // Completion is not checked here; any value counts as unanswered once required questions
        // exist.
        if (!requiredCompletion.HasValue || !formHasRequiredQuestions)
            return false;

        return true;
    }

    public static bool ShouldShowEventForm(
        int? formId,
        bool formsEnabled,
        bool eventEnded)
    {
        // A null, zero or negative form id hides the form.
        return formId is > 0 && formsEnabled && !eventEnded;
    }
}
