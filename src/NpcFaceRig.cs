using UnityEngine;

/// <summary>
/// Procedural facial expressions for the NPC crowd. Expressions are realised as
/// rigid primitive features (eyes, brows, mouth parts) moved, rotated and
/// scaled relative to their rest pose instead of vertex deformation.
///
/// Each feature carries a rest pose captured when the rig is assembled, and the
/// rig layers a per-mood delta on top of that rest pose:
///   - Happy      : eyes squash to a smile line, brows relax up, mouth curves up.
///   - Neutral    : rest pose, a calm straight-mouthed face.
///   - Angry      : brows slant down-in, eyes glare narrow, mouth flat-downturn.
///   - Delighted  : exaggerated squash, brows up, mouth wide all-grin.
///   - Impatient  : heavy-lidded eyes, irritated slanted brows, mouth a frown.
///
/// Missing feature references are looked up by child name, so the same
/// MonoBehaviour drives every NPC instance without per-prefab editing. Moods
/// are pushed through SetMood; MoodForPatience maps a patience value to a mood.
/// </summary>
[DisallowMultipleComponent]
public sealed class NpcFaceRig : MonoBehaviour
{
    /// <summary>
    /// Fixed size of the rest-pose arrays; EnsureRest recaptures when the serialized arrays have
    /// any other length, so adding a feature means changing this, Parts() and the index constants
    /// together.
    /// </summary>
    private const int PartCount = 7;

    [Header("Rig")]
    [SerializeField] private Transform eyeLeft;
    [SerializeField] private Transform eyeRight;
    [SerializeField] private Transform browLeft;
    [SerializeField] private Transform browRight;
    [SerializeField] private Transform mouthLeft;
    [SerializeField] private Transform mouthCenter;
    [SerializeField] private Transform mouthRight;

    [Header("Live mood")]
    [SerializeField] private NpcMood mood = NpcMood.Neutral;

    [Header("Editor preview")]
    [Tooltip("Applies the mood in the editor so expressions can be tuned without entering play mode.")]
    [SerializeField] private bool previewInEditor = true;

    [Tooltip("How far the mouth centre travels from its rest line, in head-local units.")]
    [SerializeField] private float mouthCurveHeight = 0.045f;

    /// <summary>
    /// Rest poses are serialized so a pose captured in the editor survives into play mode;
    /// otherwise Awake would capture whatever mood the preview last left on the face.
    /// </summary>
    [SerializeField, HideInInspector] private Vector3[] restPositions = new Vector3[PartCount];
    [SerializeField, HideInInspector] private Vector3[] restScales = new Vector3[PartCount];
    [SerializeField, HideInInspector] private Vector3[] restEulers = new Vector3[PartCount];
    /// <summary>
    /// Cleared only by RecaptureRestPose; while true, EnsureRest keeps the stored pose even if the
    /// rig's children were moved by hand.
    /// </summary>
    [SerializeField, HideInInspector] private bool hasRest;

    // Part order used by the arrays above and by every per-mood delta below.
    private const int EyeLeft = 0;
    private const int EyeRight = 1;
    private const int BrowLeft = 2;
    private const int BrowRight = 3;
    private const int MouthLeft = 4;
    private const int MouthCenter = 5;
    private const int MouthRight = 6;

    // Per-mood delta evaluated once at apply time and added on top of the rest
    // pose. Positions are deltas in the head's local space; rotations are
    // additive Euler angles; scales are multiplicative on the rest scale.
    private struct MoodShape
    {
        public float eyeScaleY;        // 1 = open eyes, lower squashes them into a smile/glare
        public float eyeSlant;         // eye roll around the view axis, mirrored per side
        public float eyeRaise;         // tilt the eyes up or drop them down
        public float browRaise;        // vertical delta on both brows
        public float browSlant;        // symmetric inward/outward tilt
        public float browScaleX;       // brow stretch (1 = rest, >1 = longer)
        public float mouthJoy;         // mouth curve (+1 grin, -1 frown), 0 = flat
        public float mouthWidth;       // mouth width multiplier (1 = rest, >1 = grin, <1 = clenched)
    }

    // Editor previews and runtime mood changes both read from the same table so
    // a tweak in either place is reflected everywhere.
    private static MoodShape ShapeOf(NpcMood value)
    {
        // Any mood not listed, including Neutral, falls through to the identity shape, so Apply
        // then returns every feature to its rest pose.
        switch (value)
        {
            case NpcMood.Delighted:
                return new MoodShape
                {
                    eyeScaleY = 0.55f,    // strong smile-line squash on every eye
                    eyeSlant = 0f,
                    eyeRaise = 0.020f,
                    browRaise = 0.055f,
                    browSlant = 6f,
                    browScaleX = 1.05f,
                    mouthJoy = 1.0f,
                    mouthWidth = 1.15f,
                };
            case NpcMood.Happy:
                return new MoodShape
                {
                    eyeScaleY = 0.85f,    // soft upper-lid squash, eyes still inviting
                    eyeSlant = 0f,
                    eyeRaise = 0.005f,
                    browRaise = 0.025f,
                    browSlant = 3f,
                    browScaleX = 1.0f,
                    mouthJoy = 0.55f,
                    mouthWidth = 1.05f,
                };
            case NpcMood.Impatient:
                return new MoodShape
                {
                    eyeScaleY = 0.70f,    // heavy-lidded but still legible
                    eyeSlant = 4f,
                    eyeRaise = -0.010f,
                    browRaise = -0.028f,
                    browSlant = -14f,     // brows pull down-in
                    browScaleX = 0.96f,
                    mouthJoy = -0.5f,     // gentle downward turn at the corners
                    mouthWidth = 0.95f,
                };
            case NpcMood.Angry:
                return new MoodShape
                {
                    eyeScaleY = 0.5f,     // sustained glare
                    eyeSlant = 8f,        // pushing toward the centreline
                    eyeRaise = -0.018f,   // eyes pulled down with the brow
                    browRaise = -0.048f,
                    browSlant = -24f,     // steep V against the bridge of the nose
                    browScaleX = 0.92f,
                    mouthJoy = -1.0f,     // sharp downward frown at the corners
                    mouthWidth = 0.9f,    // tightened jaw
                };
            default:
                return new MoodShape
                {
                    eyeScaleY = 1f,
                    eyeSlant = 0f,
                    eyeRaise = 0f,
                    browRaise = 0f,
                    browSlant = 0f,
                    browScaleX = 1f,
                    mouthJoy = 0f,
                    mouthWidth = 1f,
                };
        }
    }

    /// <summary>
    /// Resolve, then capture, then apply: capturing before resolving would store zero rest data for
    /// parts found only by name.
    /// </summary>
    private void Awake()
    {
        ResolveMissingParts();
        EnsureRest();
        Apply(mood);
    }

    /// <summary>
    /// Runs on every inspector edit; with preview off, the face is not touched in the editor.
    /// </summary>
    private void OnValidate()
    {
        if (!previewInEditor)
        {
            return;
        }
        ResolveMissingParts();
        EnsureRest();
        Apply(mood);
    }

    /// <summary>
    /// Push a mood directly and apply it to the face right away.
    /// </summary>
    public void SetMood(NpcMood value)
    {
        mood = value;
        // Repeated here because SetMood can be called on an instance whose Awake has not run yet.
        ResolveMissingParts();
        EnsureRest();
        Apply(mood);
    }

    [ContextMenu("Recapture Rest Pose")]
    private void RecaptureRestPose()
    {
        // Forces CaptureRest to read the current transforms, so use it with the face showing its
        // rest pose; capturing while a mood is shown bakes that mood into every later one.
        hasRest = false;
        ResolveMissingParts();
        CaptureRest();
        Apply(mood);
    }

    /// <summary>
    /// Maps a normalized 0..1 remaining patience to a mood. Buckets at
    /// 0.85 / 0.55 / 0.3 / 0.05 map to Delighted / Happy / Neutral / Impatient,
    /// anything at or below 0.05 is Angry.
    /// </summary>
    public static NpcMood MoodForPatience(float remainingNormalized)
    {
        // Boundaries are inclusive on the way down except the last: 0.85 is Delighted, 0.3 is
        // Neutral, but exactly 0.05 is Angry. Values above 1 stay Delighted and negative values
        // are Angry.
        if (remainingNormalized >= 0.85f) return NpcMood.Delighted;
        if (remainingNormalized >= 0.55f) return NpcMood.Happy;
        if (remainingNormalized >= 0.3f) return NpcMood.Neutral;
        if (remainingNormalized > 0.05f) return NpcMood.Impatient;
        return NpcMood.Angry;
    }

    // Stable order matches Eye_L, Eye_R, Brow_L, Brow_R, Mouth_L, Mouth_C, Mouth_R.
    private Transform[] Parts()
    {
        // Built fresh on each call so it reflects fields assigned later by ResolveMissingParts.
        return new[] { eyeLeft, eyeRight, browLeft, browRight, mouthLeft, mouthCenter, mouthRight };
    }

    private void ResolveMissingParts()
    {
        // Only null slots are filled, so references assigned in the inspector always win over name
        // lookup.
        var before = Parts();
        if (eyeLeft == null) eyeLeft = Find("Eye_L");
        if (eyeRight == null) eyeRight = Find("Eye_R");
        if (browLeft == null) browLeft = Find("Brow_L");
        if (browRight == null) browRight = Find("Brow_R");
        if (mouthLeft == null) mouthLeft = Find("Mouth_L");
        if (mouthCenter == null) mouthCenter = Find("Mouth_C");
        if (mouthRight == null) mouthRight = Find("Mouth_R");
        // A part found after the rest pose was captured takes its current pose as its rest, so
        // Apply does not move it to the rig origin.
        var parts = Parts();
        for (int i = 0; hasRest && restPositions != null && restPositions.Length == PartCount && i < PartCount; i++)
        {
            if (before[i] == null && parts[i] != null)
            {
                restPositions[i] = parts[i].localPosition;
                restScales[i] = parts[i].localScale;
                restEulers[i] = parts[i].localEulerAngles;
            }
        }
    }

    private Transform Find(string name)
    {
        // Includes inactive children, and returns the first match in hierarchy order when names
        // repeat.
        var children = GetComponentsInChildren<Transform>(true);
        foreach (var child in children)
        {
            // The rig's own transform is skipped even if its name matches.
            if (child != transform && child.name == name)
            {
                return child;
            }
        }
        return null;
    }

    private void EnsureRest()
    {
        // A length check guards against arrays serialized under a different PartCount.
        if (!hasRest || restPositions == null || restPositions.Length != PartCount)
        {
            CaptureRest();
        }
    }

    private void CaptureRest()
    {
        restPositions = new Vector3[PartCount];
        restScales = new Vector3[PartCount];
        restEulers = new Vector3[PartCount];
        var parts = Parts();
        for (int i = 0; i < PartCount; i++)
        {
            // A missing part keeps a unit scale until ResolveMissingParts captures its rest when it
            // appears.
            if (parts[i] == null)
            {
                restScales[i] = Vector3.one;
                continue;
            }
            restPositions[i] = parts[i].localPosition;
            restScales[i] = parts[i].localScale;
            restEulers[i] = parts[i].localEulerAngles;
        }
        hasRest = true;
    }

    private void Apply(NpcMood value)
    {
        // Without a rest pose, deltas would be applied to zero vectors and collapse every feature.
        if (!hasRest)
        {
            return;
        }
        var shape = ShapeOf(value);
        var parts = Parts();

        // Right-side parts use mirror -1 so a slant tilts both sides symmetrically about the
        // centreline instead of rotating the same way.
        ApplyEye(parts[EyeLeft], EyeLeft, shape, mirror: 1f);
        ApplyEye(parts[EyeRight], EyeRight, shape, mirror: -1f);
        ApplyBrow(parts[BrowLeft], BrowLeft, shape, mirror: 1f);
        ApplyBrow(parts[BrowRight], BrowRight, shape, mirror: -1f);
        // Example with mouthJoy 1 and mouthCurveHeight 0.045: corners rise 0.35 * 0.045 = 0.01575,
        // the centre drops 0.045, giving an upward curve.
        ApplyMouthPart(parts[MouthLeft], MouthLeft, shape, travel: 0.35f);
        ApplyMouthPart(parts[MouthCenter], MouthCenter, shape, travel: -1f);
        ApplyMouthPart(parts[MouthRight], MouthRight, shape, travel: 0.35f);
    }

    /// <summary>
    /// Each call writes absolute values from rest data, so repeated applies never accumulate.
    /// </summary>
    private void ApplyEye(Transform eye, int index, MoodShape shape, float mirror)
    {
        if (eye == null)
        {
            return;
        }
        // Squash only the vertical axis so the eye keeps its width.
        eye.localScale = new Vector3(
            restScales[index].x,
            restScales[index].y * shape.eyeScaleY,
            restScales[index].z);
        var raised = restPositions[index];
        raised.y += shape.eyeRaise;
        eye.localPosition = raised;
        // The slant is multiplied after the rest rotation, so it rolls around the part's own local
        // Z axis.
        eye.localRotation = Quaternion.Euler(restEulers[index])
            * Quaternion.Euler(0f, 0f, shape.eyeSlant * mirror);
    }

    private void ApplyBrow(Transform brow, int index, MoodShape shape, float mirror)
    {
        if (brow == null)
        {
            return;
        }
        brow.localScale = new Vector3(
            restScales[index].x * shape.browScaleX,
            restScales[index].y,
            restScales[index].z);
        var raised = restPositions[index];
        raised.y += shape.browRaise;
        brow.localPosition = raised;
        brow.localRotation = Quaternion.Euler(restEulers[index])
            * Quaternion.Euler(0f, 0f, shape.browSlant * mirror);
    }

    private void ApplyMouthPart(Transform part, int index, MoodShape shape, float travel)
    {
        if (part == null)
        {
            return;
        }
        // travel controls how far and in which direction each part follows
        // mouthJoy: the corners (Mouth_L/Mouth_R) use 0.35, the centre uses -1
        // so it moves opposite to the corners and the mouth bends into a curve.
        var lifted = restPositions[index];
        // Because position is rebuilt from rest each time, moods blend only by switching, never by
        // stacking.
        lifted.y += travel * shape.mouthJoy * mouthCurveHeight;
        // Scale the horizontal offset from the rest line: a mouthWidth above 1
        // widens both corners equally, below 1 narrows them.
        lifted.x = restPositions[index].x * shape.mouthWidth;
        part.localPosition = lifted;
    }
}
