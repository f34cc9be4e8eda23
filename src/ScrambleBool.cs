/// <summary>
/// Keeps a bool as _magic and _code: _code equal to _magic XOR the callback value means false, and
/// anything else means true, so the callback must return the same value between set and read.
/// </summary>
public class ScrambleBoolTrue : BaseScrambleBool {
    public ScrambleBoolTrue(GetMagicValueCallback getMagicValueCallback, bool val = false) {
        _getMagicValueCallback = getMagicValueCallback;
        SetData(val);
    }

    public override bool IsData() {
        return _code != (_magic ^ _getMagicValueCallback());
    }

    public override void SetData(bool val) {
        _magic = GenRandInt32();
        if (val) {
            // Retries in case adding the offset wraps back onto the false encoding.
            do { _code = (_magic ^ _getMagicValueCallback()) + GenRandInt31() + 1; } while (!IsData());
        } else {
            _code = _magic ^ _getMagicValueCallback();
        }
    }

    public override void Scramble() {
        // Re-encodes the current value under a fresh _magic.
        SetData(IsData());
    }
}

public class ScrambleBoolFalse : BaseScrambleBool {
    public ScrambleBoolFalse(GetMagicValueCallback getMagicValueCallback, bool val = true) {
        _getMagicValueCallback = getMagicValueCallback;
        SetData(val);
    }

    public override bool IsData() {
        // Inverse of ScrambleBoolTrue: a match means true.
        return _code == (_magic ^ _getMagicValueCallback());
    }

    public override void SetData(bool val) {
        _magic = GenRandInt32();
        if (val) {
            _code = _magic ^ _getMagicValueCallback();
        } else {
            // Same retry, until the code no longer matches.
            do { _code = (_magic ^ _getMagicValueCallback()) + GenRandInt31() + 1; } while (IsData());
        }
    }

    public override void Scramble() {
        SetData(IsData());
    }
}
