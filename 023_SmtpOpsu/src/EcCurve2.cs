/*
 * Holds one set of elliptic-curve domain parameters as byte arrays and integers, and fills it from
 * built-in hex tables keyed by integer curve ids. SelectCurve records the id, looks up OID bytes
 * through GetOidBytes and calls Configure. Each Configure case first fixes Prime through
 * ApplyCurveId, SetStage with SetPoint, or the four integer setters, then decodes the other
 * strings with DecodeHex, padded to Prime's byte length. Stage is shared state: at 24578 the
 * setters rebuild Prime and SetPoint calls Cd.C, so Stage must be set before them. IsValid then
 * checks the id, the stage and the array lengths.
 */
using System;

namespace SmtpOpsu
{
    /// <summary>
    /// Instances are mutable. Every public field can be written directly, and Configure writes
    /// CurveA, CurveB, Order, the generator and Seed straight into the instance rather than through
    /// setters. A second SelectCurve on the same object overwrites only what the chosen case
    /// assigns, so a value such as Seed can carry over from the earlier selection when the new case
    /// sets none.
    /// </summary>
    internal sealed class EcCurve2
    {
        /// <summary>
        /// Arrays keep the most significant byte first: DecodeHex writes the first digit pair to
        /// index 0, and BitLength skips zero bytes starting from index 0. After the parameterless
        /// constructor they stay null until Configure, the eight-argument constructor or a caller
        /// assigns them.
        /// </summary>
        public                  byte[]      Prime = null,
                                            CurveA = null,
                                            CurveB = null,
                                            GeneratorX = null,
                                            GeneratorY = null,
                                            Order = null,
                                            Seed = null;
        /// <summary>
        /// Stays 1 unless a Configure case sets it. Case 80 does not touch it, so after that case
        /// it still holds the previous curve's cofactor.
        /// </summary>
        public                  int         Cofactor = 1;
        /// <summary>
        /// Only the eight-argument constructor sets this. Configure never changes it, so after
        /// SelectCurve it still holds whatever the constructor was given.
        /// </summary>
        public                  string      CurveName = "";
        /// <summary>
        /// The second of the four integers fed to RebuildPrime and Cd.C. It lives in its own field
        /// while the other three sit in field. It holds 0 after construction, a non-negative value
        /// from SetSecondParameter, or whatever Cd.C's array held after the call in SetPoint.
        /// </summary>
        private                 int         secondParameter = 0;
        /// <summary>
        /// Both start at 24576. That is below the 24832–24842 range IsValid accepts for
        /// SelectedCurveId and is neither 24577 nor 24578, the two stages it accepts, so a fresh
        /// instance fails IsValid until ApplyCurveId and a stage are applied.
        /// </summary>
        public                  int         SelectedCurveId = 24576,
                                            Stage = 24576;
        /// <summary>
        /// Holds four unrelated integers. Start is the value from SetFieldA, and DecodeLength
        /// returns it under stage 24578. Length comes from SetFieldN, Index from SetFieldC, and
        /// Count is the curve id last passed to SelectCurve, which GetKeySize returns and IsValid
        /// range-checks against 0 to 80.
        /// </summary>
        private                 ContentTypeEncoder.BufferSpan field;
        /// <summary>
        /// OID bytes looked up by SelectCurve. It is null after either constructor, and null after
        /// selecting an id that GetOidBytes does not list.
        /// </summary>
        private                 byte[]      oid = null;

        /// <summary>
        /// Leaves every byte array at its null initializer and CurveName empty; only the integer
        /// state is reset.
        /// </summary>
        public EcCurve2()
        {
            field.Start = 0;
            secondParameter = 0;
            field.Length = 0;
            field.Index = 0;
            SelectedCurveId = 24576;
            Stage = 24576;
            // 80 is the top of IsValid's accepted Count range and also the Configure id that
            // empties Prime, so a new instance reports the same key size as one reset through
            // SelectCurve(80).
            field.Count = 80;
            oid = null;
        }

        /// <summary>
        /// Builds a named instance from explicit arrays, each stored through
        /// CertificateCodec.CopyBytesOrEmpty. The integer state is reset exactly as in the
        /// parameterless constructor, so Stage and SelectedCurveId stay at 24576 and IsValid
        /// reports false until ApplyCurveId and SetStage are called. Cofactor is not a parameter
        /// and stays 1.
        /// </summary>
        public EcCurve2(byte[] prime, byte[] curveA, byte[] curveB, byte[] generatorX, byte[] generatorY, byte[] order, byte[] seed, string name)
        {
            Prime = CertificateCodec.CopyBytesOrEmpty(prime);
            CurveA = CertificateCodec.CopyBytesOrEmpty(curveA);
            CurveB = CertificateCodec.CopyBytesOrEmpty(curveB);
            GeneratorX = CertificateCodec.CopyBytesOrEmpty(generatorX);
            GeneratorY = CertificateCodec.CopyBytesOrEmpty(generatorY);
            Order = CertificateCodec.CopyBytesOrEmpty(order);
            Seed = CertificateCodec.CopyBytesOrEmpty(seed);
            // The name is stored as given, without any check.
            CurveName = name;
            field.Start = 0;
            secondParameter = 0;
            field.Length = 0;
            field.Index = 0;
            // Stage starts at 24576 here too, so DecodeLength measures the Prime passed in with
            // BitLength instead of returning field.Start.
            SelectedCurveId = 24576;
            Stage = 24576;
            field.Count = 80;
            oid = null;
            return;
        }

        /// <summary>
        /// Loads the built-in parameters for curveId into this instance. Count and oid are written
        /// before Configure runs. An unknown id makes Configure throw CryptographicException before
        /// it changes any curve field, so the arrays, Stage and SelectedCurveId keep their earlier
        /// values while Count and oid already reflect the rejected id.
        /// </summary>
        public void SelectCurve(int curveId)
        {
            // Count keeps the requested id even when Configure rejects it, so GetKeySize then
            // reports that id. For example, SelectCurve(40) stores 40 here, gets C2pnb163v3Oid,
            // and then Configure throws because it has no case 40.
            field.Count = curveId;
            // Null for ids outside GetOidBytes' table. Configure runs either way and decides on
            // its own whether the id is accepted.
            oid = GetOidBytes(curveId);
            //Get Curve
            Configure(curveId, this);
            return;
        }

        /// <summary>
        /// Returns the curve id last stored by SelectCurve, or 80 before any selection, not a value
        /// computed from Prime. DecodeLength is the member that measures Prime.
        /// </summary>
        public int GetKeySize()
        {
            int curveId;
            curveId = field.Count;
            return (curveId);
        }

        /// <summary>
        /// Sets the stage and Prime for ids 24833 to 24842 and records the id. For 24832 it only
        /// records the id and leaves Stage and Prime as they were, which is why the Configure cases
        /// that supply their own prime pass 24832. In every table case SetStage runs before
        /// SetPoint, because SetPoint chooses its branch from Stage.
        /// </summary>
        public void ApplyCurveId(int curveId)
        {
            switch (curveId)
            {
                // Ids 24833–24837 set stage 24577, under which SetPoint only stores the decoded
                // prime. For example, 24835 leaves Prime decoded from P256Prime, and Configure
                // case 0 then pads A, B and the generator to that length.
                case 24833: SetStage(24577); SetPoint(DecodeHex(P192Prime, false, 0)); break;
                case 24834: SetStage(24577); SetPoint(DecodeHex(P224Prime, false, 0)); break;
                case 24835: SetStage(24577); SetPoint(DecodeHex(P256Prime, false, 0)); break;
                case 24836: SetStage(24577); SetPoint(DecodeHex(P384Prime, false, 0)); break;
                case 24837: SetStage(24577); SetPoint(DecodeHex(P521Prime, false, 0)); break;
                // Ids 24838–24842 set stage 24578 first. SetPoint then both stores the decoded
                // polynomial and passes it, with the four integers, to Cd.C, copying back whatever
                // the arrays hold afterwards.
                case 24838: SetStage(24578); SetPoint(DecodeHex(Sect163Polynomial, false, 0)); break;
                case 24839: SetStage(24578); SetPoint(DecodeHex(Sect233Polynomial, false, 0)); break;
                case 24840: SetStage(24578); SetPoint(DecodeHex(Sect283Polynomial, false, 0)); break;
                case 24841: SetStage(24578); SetPoint(DecodeHex(Sect409Polynomial, false, 0)); break;
                case 24842: SetStage(24578); SetPoint(DecodeHex(Sect571Polynomial, false, 0)); break;
                // 24832 is accepted but changes nothing except SelectedCurveId below.
                case 24832: break;
                // The throw happens before SelectedCurveId is assigned, so a rejected id leaves
                // the previous id, stage and prime in place.
                default: throw new System.Security.Cryptography.CryptographicException("Unknown curve");
            }
            // Stored only after a case succeeds, so when it is set through this method
            // SelectedCurveId always lies in 24832–24842, the same range IsValid checks.
            SelectedCurveId = curveId;

            return;
        }

        /// <summary>
        /// Accepts any value without a check. Only 24577 and 24578 pass IsValid, and only 24578
        /// changes how SetPoint and the four integer setters behave. Call it before SetPoint or the
        /// integer setters: they read Stage at call time and do not revisit earlier values when
        /// Stage later changes.
        /// </summary>
        public void SetStage(int stage)
        {
            Stage = stage;
            return;
        }

        /// <summary>
        /// Unlike the other three integer setters, this one has no non-negative check, so a
        /// negative value is stored. Under stage 24578 each setter rebuilds Prime from all four
        /// current integers. In the Configure cases that call SetFieldA, SetSecondParameter,
        /// SetFieldN and SetFieldC in turn, only the last rebuild reflects the complete new set.
        /// </summary>
        public void SetFieldA(int value)
        {
            bool
                binary;
            field.Start = value;
            // Start is stored before the stage test, so the value is kept under every stage; only
            // the rebuild depends on Stage.
            binary = Stage==24578;
            if (binary)
            {
                RebuildPrime();
            }
            return;
        }

        /// <summary>
        /// Negative values are dropped silently, and neither the field nor Prime changes. A
        /// non-negative value is stored and, under stage 24578, Prime is rebuilt at once. Under any
        /// other stage the value is only stored, and it matters only when a later RebuildPrime or
        /// Cd.C call reads it.
        /// </summary>
        public void SetSecondParameter(int value)
        {
            bool
                valid;
            valid = value>=0;
            if (valid)
            {
                secondParameter = value;
                valid = Stage==24578;
                if (valid)
                {
                    RebuildPrime();
                }
            }
            return;
        }

        /// <summary>
        /// Follows the same pattern for field.Length. In Configure case 17, stage 24578 is already
        /// set, so SetFieldN(3) rebuilds Prime from 131, 2, 3 and whatever field.Index held from
        /// before. SetFieldC(8) then rebuilds it again from 131, 2, 3 and 8.
        /// </summary>
        public void SetFieldN(int value)
        {
            bool
                valid;
            valid = value>=0;
            if (valid)
            {
                field.Length = value;
                valid = Stage==24578;
                if (valid)
                {
                    RebuildPrime();
                }
            }
            return;
        }

        /// <summary>
        /// Sets field.Index, the fourth integer. The Configure cases that use the integer setters
        /// call this one last, so its rebuild is the one that leaves Prime matching all four
        /// values, for example 113, 9, 0 and 0 for ids 15 and 16.
        /// </summary>
        public void SetFieldC(int value)
        {
            bool
                valid;
            valid = value>=0;
            if (valid)
            {
                field.Index = value;
                valid = Stage==24578;
                if (valid)
                {
                    RebuildPrime();
                }
            }
            return;
        }

        /// <summary>
        /// Stores the new prime or polynomial and keeps the four integers in step with it. An empty
        /// array zeroes all four integers whatever the stage. A non-empty array under stage 24578
        /// is also passed, with the integers, to Cd.C; under any other stage the integers keep
        /// their values. Prime is not rebuilt here, so even after the Cd.C branch it is exactly
        /// what CopyBytesOrEmpty returned.
        /// </summary>
        public void SetPoint(byte[] value)
        {
            bool
                binary,
                empty;
            LargeInteger
                polynomial;
            int[]
                first,
                second,
                third,
                fourth;
            // Prime is assigned first, and the branches below test the stored array rather than
            // the argument.
            Prime = CertificateCodec.CopyBytesOrEmpty(value);
            // The emptiness test decides the whole branch: an empty Prime zeroes the integers
            // whatever Stage holds.
            empty = Prime.Length==0;
            if (empty)
            {
                // Configure case 80 reaches this branch by passing an empty array. The four
                // integers go back to 0 as in a new instance, but field.Count is not touched.
                field.Start = 0;
                secondParameter = 0;
                field.Length = 0;
                field.Index = 0;
            }
            else
            {
                // Stage is read here, at call time, so SetStage must come first for the Cd.C
                // branch to run.
                binary = Stage==24578;
                if (binary)
                {
                    // A fresh LargeInteger is filled from Prime through LargeInteger.FromBytes on
                    // each call, so nothing from an earlier call reaches Cd.C.
                    polynomial = new LargeInteger();
                    LargeInteger.FromBytes(Prime, polynomial);
                    // Each integer is wrapped in a one-element array so the call can hand back new
                    // values. The four assignments after the call copy them back in the same
                    // order: Start, second parameter, Length, Index.
                    first = new int[] {field.Start};
                    second = new int[] {secondParameter};
                    third = new int[] {field.Length};
                    fourth = new int[] {field.Index};
                    // Cd.C receives the LargeInteger and the four arrays, and only the arrays'
                    // contents are read back afterwards.
                    Cd.C(polynomial, first, second, third, fourth);
                    field.Start = first[0];
                    secondParameter = second[0];
                    field.Length = third[0];
                    field.Index = fourth[0];
                }

            }

            return;
        }

        /// <summary>
        /// Under stage 24578 this returns field.Start as set by SetFieldA or by Cd.C's read-back;
        /// otherwise it measures Prime with BitLength. After Configure case 78, Prime is the 14
        /// bytes of Secp112Prime with top byte 0xDB, giving 13*8 + 8 = 112. An empty or null Prime
        /// gives 0.
        /// </summary>
        public int DecodeLength()
        {
            int length;
            bool
                binary;
            binary = Stage==24578;
            if (binary)
            {
                length = field.Start;
            }
            else
            {
                // BitLength counts from the first non-zero byte, so leading zero bytes in Prime do
                // not add to the result.
                length = BitLength(Prime);
            }
            return (length);
        }

        /// <summary>
        /// Checks four conditions in order and stops at the first failure: Count in 0–80, Stage
        /// 24577 or 24578, SelectedCurveId in 24832–24842, then a non-zero length for CurveA,
        /// CurveB, Prime, Order and both generator coordinates. Seed and Cofactor are not checked,
        /// so curves whose case sets no seed can still pass. Because the stage test comes first, a
        /// parameterless instance returns false without reading its null arrays.
        /// </summary>
        public bool IsValid()
        {
            bool result;
            bool
                check;
            // Every id Configure accepts lies between 0 and 80, so this admits any id that
            // SelectCurve can store without throwing.
            check = field.Count>=0&&field.Count<=80;
            if (!(check))
            {
                result = false;
            }
            else
            {
                check = Stage==24577||Stage==24578;
                if (!(check))
                {
                    result = false;
                }
                else
                {
                    // This range is exactly the set of ids ApplyCurveId accepts.
                    check = SelectedCurveId>=24832&&SelectedCurveId<=24842;
                    if (!(check))
                    {
                        result = false;
                    }
                    else
                    {
                        // After any Configure case other than 80 all six arrays are assigned. Case
                        // 80 sets stage 24576 and fails earlier, so this line meets a null array
                        // only when a caller has set Stage and the id by hand on an instance whose
                        // arrays were never filled.
                        check = CurveA.Length!=0&&CurveB.Length!=0&&Prime.Length!=0&&
                            Order.Length!=0&&GeneratorX.Length!=0&&GeneratorY.Length!=0;
                        if (!(check))
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }
            return (result);
        }

        /// <summary>
        /// Rebuilds Prime from the four integers through Cd.Y, then sizes the byte form as (bit
        /// length + 7) / 8, rounding up to whole bytes. A 114-bit value gives 121/8 = 15 bytes, and
        /// a 113-bit value gives 120/8 = 15 as well. The result of Cd.s replaces Prime outright, so
        /// any prime set earlier by SetPoint is discarded.
        /// </summary>
        private void RebuildPrime()
        {
            LargeInteger
                polynomial;
            int
                length;
            polynomial = new LargeInteger();
            // Cd.Y is given a new LargeInteger and the four current integers in the order Start,
            // second parameter, Length, Index.
            Cd.Y(polynomial, field.Start, secondParameter, field.Length, field.Index);
            length = ((LargeInteger.BitLength(polynomial)+7)/8);
            // The array Cd.s returns for the computed byte count is stored as Prime directly,
            // without going through CopyBytesOrEmpty.
            Prime = Cd.s(polynomial, length);
            return;
        }

        /// <summary>
        /// Maps a curve id to a stored OID byte array, or to null for ids not listed. It returns
        /// the shared static array instance itself. The ids are the same ones Configure uses; for
        /// example, id 0 gives Secp256r1Oid here and goes through ApplyCurveId(24835) there.
        /// </summary>
        public static byte[] GetOidBytes(int curveId)
        {
            byte[]
                oidBytes;
            switch (curveId)
            {
                case 78: oidBytes = Secp112r1Oid; break;
                case 79: oidBytes = Secp112r2Oid; break;
                case 5: oidBytes = Secp128r1Oid; break;
                case 6: oidBytes = Secp128r2Oid; break;
                case 7: oidBytes = Secp160k1Oid; break;
                case 8: oidBytes = Secp160r1Oid; break;
                case 9: oidBytes = Secp160r2Oid; break;
                case 10: oidBytes = Secp192k1Oid; break;
                case 11: oidBytes = Secp192r1Oid; break;
                case 12: oidBytes = Secp224k1Oid; break;
                case 13: oidBytes = Secp224r1Oid; break;
                case 14: oidBytes = Secp256k1Oid; break;
                case 0: oidBytes = Secp256r1Oid; break;
                case 1: oidBytes = Secp384r1Oid; break;
                case 2: oidBytes = Secp521r1Oid; break;
                case 15: oidBytes = Sect113r1Oid; break;
                case 16: oidBytes = Sect113r2Oid; break;
                case 17: oidBytes = Sect131r1Oid; break;
                case 18: oidBytes = Sect131r2Oid; break;
                case 19: oidBytes = Sect163k1Oid; break;
                case 20: oidBytes = Sect163r1Oid; break;
                case 21: oidBytes = Sect163r2Oid; break;
                case 22: oidBytes = Sect193r1Oid; break;
                case 23: oidBytes = Sect193r2Oid; break;
                case 24: oidBytes = Sect233k1Oid; break;
                case 25: oidBytes = Sect233r1Oid; break;
                case 26: oidBytes = Sect239k1Oid; break;
                case 27: oidBytes = Sect283k1Oid; break;
                case 28: oidBytes = Sect283r1Oid; break;
                case 29: oidBytes = Sect409k1Oid; break;
                case 30: oidBytes = Sect409r1Oid; break;
                case 31: oidBytes = Sect571k1Oid; break;
                case 32: oidBytes = Sect571r1Oid; break;
                // Ids 33 to 57 have OIDs here but no case in Configure, so SelectCurve finds an
                // OID for them and then Configure throws.
                case 33: oidBytes = Prime192v2Oid; break;
                case 34: oidBytes = Prime192v3Oid; break;
                case 35: oidBytes = Prime239v1Oid; break;
                case 36: oidBytes = Prime239v2Oid; break;
                case 37: oidBytes = Prime239v3Oid; break;
                case 38: oidBytes = C2pnb163v1Oid; break;
                case 39: oidBytes = C2pnb163v2Oid; break;
                case 40: oidBytes = C2pnb163v3Oid; break;
                case 41: oidBytes = C2pnb176w1Oid; break;
                case 42: oidBytes = C2tnb191v1Oid; break;
                case 43: oidBytes = C2tnb191v2Oid; break;
                case 44: oidBytes = C2tnb191v3Oid; break;
                case 45: oidBytes = C2onb191v4Oid; break;
                case 46: oidBytes = C2onb191v5Oid; break;
                case 47: oidBytes = C2pnb208w1Oid; break;
                case 48: oidBytes = C2tnb239v1Oid; break;
                case 49: oidBytes = C2tnb239v2Oid; break;
                case 50: oidBytes = C2tnb239v3Oid; break;
                case 51: oidBytes = C2onb239v4Oid; break;
                case 52: oidBytes = C2onb239v5Oid; break;
                case 53: oidBytes = C2pnb272w1Oid; break;
                case 54: oidBytes = C2pnb304w1Oid; break;
                case 55: oidBytes = C2tnb359v1Oid; break;
                case 56: oidBytes = C2pnb368w1Oid; break;
                case 57: oidBytes = C2tnb431r1Oid; break;
                case 58: oidBytes = Gost2001TestOid; break;
                case 59: oidBytes = Gost2001Set1Oid; break;
                case 60: oidBytes = Gost2001Set2Oid; break;
                case 61: oidBytes = Gost2001Set3Oid; break;
                case 62: oidBytes = Gost2001Xch1Oid; break;
                case 63: oidBytes = Gost2001Xch2Oid; break;
                case 64: oidBytes = BrainpoolP160r1Oid; break;
                case 65: oidBytes = BrainpoolP160t1Oid; break;
                case 66: oidBytes = BrainpoolP192r1Oid; break;
                case 67: oidBytes = BrainpoolP192t1Oid; break;
                case 68: oidBytes = BrainpoolP224r1Oid; break;
                case 69: oidBytes = BrainpoolP224t1Oid; break;
                case 70: oidBytes = BrainpoolP256r1Oid; break;
                case 71: oidBytes = BrainpoolP256t1Oid; break;
                case 72: oidBytes = BrainpoolP320r1Oid; break;
                case 73: oidBytes = BrainpoolP320t1Oid; break;
                case 74: oidBytes = BrainpoolP384r1Oid; break;
                case 75: oidBytes = BrainpoolP384t1Oid; break;
                case 76: oidBytes = BrainpoolP512r1Oid; break;
                case 77: oidBytes = BrainpoolP512t1Oid; break;
                case 3: oidBytes = Curve25519Oid; break;
                case 4: oidBytes = Curve448Oid; break;
                // Null also covers 80, the Configure case that empties the curve, so
                // SelectCurve(80) leaves oid null.
                default: oidBytes = null; break;
            }
            return (oidBytes);
        }

        /// <summary>
        /// Loads all of data into result with LargeInteger.FromBytesRange. When template is given,
        /// result is forced to template's digit count: digits from result.Length up to
        /// template.Length are zeroed and Length is set. A 3-digit result against a 5-digit
        /// template gets digits 3 and 4 zeroed and Length 5. A longer result skips the loop, and
        /// its Length shrinks to template's. result.Digits must hold at least template.Length
        /// entries. The caller's object is changed in place.
        /// </summary>
        public static void PadTo(byte[] data, LargeInteger template, ref LargeInteger result)
        {
            int
                index;
            LargeInteger.FromBytesRange(data, 0, data.Length, result);
            // With a null template, result keeps whatever length FromBytesRange gave it.
            if (template!=null)
            {
                for (index = result.Length; index<template.Length; index++)
                {
                    result.Digits[index] = 0;
                }

                result.Length = template.Length;
            }
            return;
        }

        /// <summary>
        /// Fills curve with the built-in parameters for curveId. Every case fixes Prime first,
        /// because A, B and the generator coordinates are then decoded with curve.Prime.Length as
        /// their minimum width. Order and Seed use width 0 and keep their own length. Unknown ids
        /// throw before anything is written.
        /// </summary>
        public static void Configure(int curveId, EcCurve2 curve)
        {
            switch (curveId)
            {
                // Id 80 clears rather than loads. Prime becomes empty, the four integers return to
                // 0 and Stage to 24576, so IsValid fails. CurveA, CurveB, Order, the generator,
                // Seed and Cofactor keep whatever the previous selection left.
                case 80: curve.ApplyCurveId(24832); curve.SetStage(24576); curve.SetPoint(emptyPrime); break;
                // This is the pattern for curves whose prime is not in ApplyCurveId's table. 24832
                // leaves stage and prime alone, SetStage(24577) keeps SetPoint on its plain
                // branch, and SetPoint then installs the prime. Here the 28-digit Secp112Prime
                // gives 14 bytes, so A, B, Gx and Gy come back as 14-byte arrays and the 40-digit
                // seed as 20 bytes.
                case 78: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp112Prime, false, 0)); curve.CurveA = DecodeHex(Secp112r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp112r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp112r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp112r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp112r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp112r1Seed, false, 0); break;
                case 79: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp112Prime, false, 0)); curve.CurveA = DecodeHex(Secp112r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp112r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp112r2Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Secp112r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp112r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp112r2Seed, false, 0); break;
                case 5: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp128Prime, false, 0)); curve.CurveA = DecodeHex(Secp128r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp128r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp128r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp128r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp128r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp128r1Seed, false, 0); break;
                case 6: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp128Prime, false, 0)); curve.CurveA = DecodeHex(Secp128r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp128r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp128r2Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Secp128r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp128r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp128r2Seed, false, 0); break;
                // Case 7 sets no Seed, so Seed keeps the previous selection's value, which is null
                // on a parameterless instance. Secp160k1A decodes with width 20 to twenty zero
                // bytes. Secp160k1Order has 42 digits and keeps all 21 bytes because its width is
                // 0.
                case 7: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp160k1Prime, false, 0)); curve.CurveA = DecodeHex(Secp160k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp160k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp160k1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp160k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp160k1Gy, false, curve.Prime.Length); break;
                case 8: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp160r1Prime, false, 0)); curve.CurveA = DecodeHex(Secp160r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp160r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp160r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp160r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp160r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp160r1Seed, false, 0); break;
                case 9: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp160k1Prime, false, 0)); curve.CurveA = DecodeHex(Secp160r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp160r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp160r2Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp160r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp160r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp160r2Seed, false, 0); break;
                case 10: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp192k1Prime, false, 0)); curve.CurveA = DecodeHex(Secp192k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp192k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp192k1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp192k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp192k1Gy, false, curve.Prime.Length); break;
                // This is the pattern for curves in ApplyCurveId's table. 24833 sets stage 24577
                // and installs Prime from P192Prime in one call, so no SetStage or SetPoint
                // follows, and curve.Prime.Length is already final when A is decoded.
                case 11: curve.ApplyCurveId(24833); curve.CurveA = DecodeHex(Secp192r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp192r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp192r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp192r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp192r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp192r1Seed, false, 0); break;
                case 12: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp224k1Prime, false, 0)); curve.CurveA = DecodeHex(Secp224k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp224k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp224k1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp224k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp224k1Gy, false, curve.Prime.Length); break;
                case 13: curve.ApplyCurveId(24834); curve.CurveA = DecodeHex(Secp224r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp224r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp224r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp224r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp224r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp224r1Seed, false, 0); break;
                case 14: curve.ApplyCurveId(24832); curve.SetStage(24577); curve.SetPoint(DecodeHex(Secp256k1Prime, false, 0)); curve.CurveA = DecodeHex(Secp256k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp256k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp256k1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp256k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp256k1Gy, false, curve.Prime.Length); break;
                // Id 0 goes through 24835; GetOidBytes gives Secp256r1Oid for the same id.
                case 0: curve.ApplyCurveId(24835); curve.CurveA = DecodeHex(Secp256r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp256r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp256r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp256r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp256r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp256r1Seed, false, 0); break;
                case 1: curve.ApplyCurveId(24836); curve.CurveA = DecodeHex(Secp384r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp384r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp384r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp384r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp384r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp384r1Seed, false, 0); break;
                case 2: curve.ApplyCurveId(24837); curve.CurveA = DecodeHex(Secp521r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Secp521r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Secp521r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(Secp521r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Secp521r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Secp521r1Seed, false, 0); break;
                // This is the pattern for curves whose prime comes from integers. SetStage(24578)
                // comes before the setters, so each one runs RebuildPrime, and the four calls
                // leave Prime built from 113, 9, 0 and 0. ApplyCurveId(24832) only records the id.
                // The width for A, B and the generator is whatever byte length Cd.s returned.
                case 15: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(113); curve.SetSecondParameter(9); curve.SetFieldN(0); curve.SetFieldC(0); curve.CurveA = DecodeHex(Sect113r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect113r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect113r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect113r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect113r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect113r1Seed, false, 0); break;
                case 16: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(113); curve.SetSecondParameter(9); curve.SetFieldN(0); curve.SetFieldC(0); curve.CurveA = DecodeHex(Sect113r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect113r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect113r2Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect113r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect113r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect113r2Seed, false, 0); break;
                // Same integer pattern with 131, 2, 3 and 8. The rebuilds after SetFieldA,
                // SetSecondParameter and SetFieldN still use whatever the later integers held
                // before, so only SetFieldC's rebuild has all four new values.
                case 17: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(131); curve.SetSecondParameter(2); curve.SetFieldN(3); curve.SetFieldC(8); curve.CurveA = DecodeHex(Sect131r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect131r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect131r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect131r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect131r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect131r1Seed, false, 0); break;
                case 18: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(131); curve.SetSecondParameter(2); curve.SetFieldN(3); curve.SetFieldC(8); curve.CurveA = DecodeHex(Sect131r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect131r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect131r2Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect131r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect131r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect131r2Seed, false, 0); break;
                // 24838 sets stage 24578 and installs Sect163Polynomial (42 digits, 21 bytes)
                // through SetPoint, which also runs Cd.C on the integers. A, B and the generator
                // are padded to 21 bytes, so Sect163k1A becomes twenty zero bytes followed by
                // 0x01. This case sets no Seed.
                case 19: curve.ApplyCurveId(24838); curve.CurveA = DecodeHex(Sect163k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect163k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect163k1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect163k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect163k1Gy, false, curve.Prime.Length); break;
                case 20: curve.ApplyCurveId(24838); curve.CurveA = DecodeHex(Sect163r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect163r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect163r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect163r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect163r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect163r1Seed, false, 0); break;
                case 21: curve.ApplyCurveId(24838); curve.CurveA = DecodeHex(Sect163r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect163r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect163r2Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect163r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect163r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect163r2Seed, false, 0); break;
                // Integer pattern again with 193, 15, 0 and 0, shared by ids 22 and 23.
                case 22: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(193); curve.SetSecondParameter(15); curve.SetFieldN(0); curve.SetFieldC(0); curve.CurveA = DecodeHex(Sect193r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect193r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect193r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect193r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect193r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect193r1Seed, false, 0); break;
                case 23: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(193); curve.SetSecondParameter(15); curve.SetFieldN(0); curve.SetFieldC(0); curve.CurveA = DecodeHex(Sect193r2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect193r2B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect193r2Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect193r2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect193r2Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect193r2Seed, false, 0); break;
                case 24: curve.ApplyCurveId(24839); curve.CurveA = DecodeHex(Sect233k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect233k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect233k1Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Sect233k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect233k1Gy, false, curve.Prime.Length); break;
                case 25: curve.ApplyCurveId(24839); curve.CurveA = DecodeHex(Sect233r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect233r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect233r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect233r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect233r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect233r1Seed, false, 0); break;
                // Integer pattern with 239, 158, 0 and 0; no Seed is set, and Cofactor is 4.
                case 26: curve.SetStage(24578); curve.ApplyCurveId(24832); curve.SetFieldA(239); curve.SetSecondParameter(158); curve.SetFieldN(0); curve.SetFieldC(0); curve.CurveA = DecodeHex(Sect239k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect239k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect239k1Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Sect239k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect239k1Gy, false, curve.Prime.Length); break;
                case 27: curve.ApplyCurveId(24840); curve.CurveA = DecodeHex(Sect283k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect283k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect283k1Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Sect283k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect283k1Gy, false, curve.Prime.Length); break;
                case 28: curve.ApplyCurveId(24840); curve.CurveA = DecodeHex(Sect283r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect283r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect283r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect283r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect283r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect283r1Seed, false, 0); break;
                case 29: curve.ApplyCurveId(24841); curve.CurveA = DecodeHex(Sect409k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect409k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect409k1Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Sect409k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect409k1Gy, false, curve.Prime.Length); break;
                case 30: curve.ApplyCurveId(24841); curve.CurveA = DecodeHex(Sect409r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect409r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect409r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect409r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect409r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect409r1Seed, false, 0); break;
                // Ids 31 and 32 both use 24842, so they share the polynomial and the Prime width
                // and differ only in their coefficient, order, generator, seed and cofactor
                // strings.
                case 31: curve.ApplyCurveId(24842); curve.CurveA = DecodeHex(Sect571k1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect571k1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect571k1Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Sect571k1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect571k1Gy, false, curve.Prime.Length); break;
                case 32: curve.ApplyCurveId(24842); curve.CurveA = DecodeHex(Sect571r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Sect571r1B, false, curve.Prime.Length); curve.Order = DecodeHex(Sect571r1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Sect571r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Sect571r1Gy, false, curve.Prime.Length); curve.Seed = DecodeHex(Sect571r1Seed, false, 0); break;
                // The GOST cases call SetStage(24577) before ApplyCurveId(24832). Their relative
                // order does not matter, since 24832 leaves Stage alone, but SetStage must come
                // before SetPoint. Ids 58 to 63 all set Cofactor 2 and none of them sets Seed.
                case 58: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Gost2001TestPrime, false, 0)); curve.CurveA = DecodeHex(Gost2001TestA, false, curve.Prime.Length); curve.CurveB = DecodeHex(Gost2001TestB, false, curve.Prime.Length); curve.Order = DecodeHex(Gost2001TestOrder, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Gost2001TestGx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Gost2001TestGy, false, curve.Prime.Length); break;
                case 59: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Gost2001Set1Prime, false, 0)); curve.CurveA = DecodeHex(Gost2001Set1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Gost2001Set1B, false, curve.Prime.Length); curve.Order = DecodeHex(Gost2001Set1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Gost2001Set1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Gost2001Set1Gy, false, curve.Prime.Length); break;
                case 60: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Gost2001Set2Prime, false, 0)); curve.CurveA = DecodeHex(Gost2001Set2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Gost2001Set2B, false, curve.Prime.Length); curve.Order = DecodeHex(Gost2001Set2Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Gost2001Set2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Gost2001Set2Gy, false, curve.Prime.Length); break;
                case 61: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Gost2001Set3Prime, false, 0)); curve.CurveA = DecodeHex(Gost2001Set3A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Gost2001Set3B, false, curve.Prime.Length); curve.Order = DecodeHex(Gost2001Set3Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Gost2001Set3Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Gost2001Set3Gy, false, curve.Prime.Length); break;
                case 62: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Gost2001Xch1Prime, false, 0)); curve.CurveA = DecodeHex(Gost2001Xch1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Gost2001Xch1B, false, curve.Prime.Length); curve.Order = DecodeHex(Gost2001Xch1Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Gost2001Xch1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Gost2001Xch1Gy, false, curve.Prime.Length); break;
                case 63: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Gost2001Xch2Prime, false, 0)); curve.CurveA = DecodeHex(Gost2001Xch2A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Gost2001Xch2B, false, curve.Prime.Length); curve.Order = DecodeHex(Gost2001Xch2Order, false, 0); curve.Cofactor = 2; curve.GeneratorX = DecodeHex(Gost2001Xch2Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Gost2001Xch2Gy, false, curve.Prime.Length); break;
                // Brainpool ids 64 to 77 use the same explicit-prime pattern, each with Cofactor 1
                // and no Seed.
                case 64: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP160r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP160r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP160r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP160r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP160r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP160r1Gy, false, curve.Prime.Length); break;
                case 65: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP160t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP160t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP160t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP160t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP160t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP160t1Gy, false, curve.Prime.Length); break;
                case 66: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP192r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP192r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP192r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP192r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP192r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP192r1Gy, false, curve.Prime.Length); break;
                case 67: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP192t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP192t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP192t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP192t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP192t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP192t1Gy, false, curve.Prime.Length); break;
                case 68: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP224r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP224r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP224r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP224r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP224r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP224r1Gy, false, curve.Prime.Length); break;
                case 69: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP224t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP224t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP224t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP224t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP224t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP224t1Gy, false, curve.Prime.Length); break;
                case 70: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP256r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP256r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP256r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP256r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP256r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP256r1Gy, false, curve.Prime.Length); break;
                case 71: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP256t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP256t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP256t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP256t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP256t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP256t1Gy, false, curve.Prime.Length); break;
                case 72: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP320r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP320r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP320r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP320r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP320r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP320r1Gy, false, curve.Prime.Length); break;
                case 73: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP320t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP320t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP320t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP320t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP320t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP320t1Gy, false, curve.Prime.Length); break;
                case 74: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP384r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP384r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP384r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP384r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP384r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP384r1Gy, false, curve.Prime.Length); break;
                case 75: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP384t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP384t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP384t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP384t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP384t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP384t1Gy, false, curve.Prime.Length); break;
                case 76: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP512r1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP512r1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP512r1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP512r1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP512r1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP512r1Gy, false, curve.Prime.Length); break;
                case 77: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(BrainpoolP512t1Prime, false, 0)); curve.CurveA = DecodeHex(BrainpoolP512t1A, false, curve.Prime.Length); curve.CurveB = DecodeHex(BrainpoolP512t1B, false, curve.Prime.Length); curve.Order = DecodeHex(BrainpoolP512t1Order, false, 0); curve.Cofactor = 1; curve.GeneratorX = DecodeHex(BrainpoolP512t1Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(BrainpoolP512t1Gy, false, curve.Prime.Length); break;
                // Id 3 sets Cofactor 8. Its 64-digit prime gives a 32-byte Prime with top byte
                // 0x7F, so DecodeLength returns 31*8 + 7 = 255.
                case 3: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Curve25519Prime, false, 0)); curve.CurveA = DecodeHex(Curve25519A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Curve25519B, false, curve.Prime.Length); curve.Order = DecodeHex(Curve25519Order, false, 0); curve.Cofactor = 8; curve.GeneratorX = DecodeHex(Curve25519Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Curve25519Gy, false, curve.Prime.Length); break;
                // Curve448Prime has 112 digits, so Prime is 56 bytes. Curve448A (6 digits) and
                // Curve448Gx (2 digits) are padded with leading zero bytes to 56.
                case 4: curve.SetStage(24577); curve.ApplyCurveId(24832); curve.SetPoint(DecodeHex(Curve448Prime, false, 0)); curve.CurveA = DecodeHex(Curve448A, false, curve.Prime.Length); curve.CurveB = DecodeHex(Curve448B, false, curve.Prime.Length); curve.Order = DecodeHex(Curve448Order, false, 0); curve.Cofactor = 4; curve.GeneratorX = DecodeHex(Curve448Gx, false, curve.Prime.Length); curve.GeneratorY = DecodeHex(Curve448Gy, false, curve.Prime.Length); break;
                // Thrown before any field is written, so an unknown id leaves curve exactly as it
                // was.
                default: throw new System.Security.Cryptography.CryptographicException("Unknown curve");
            }
            return;
        }

        /// <summary>
        /// Turns a hex string into bytes, first digit pair first. The result is left-padded with
        /// zero bytes to length when length exceeds the pair count, and a smaller length never
        /// truncates. For ("07", false, 20), byteCount is 1, the result has 20 bytes, indices 0 to
        /// 18 stay zero and the pair lands at index 19. With length 0, a 40-digit string gives
        /// exactly 20 bytes.
        /// </summary>
        public static byte[] DecodeHex(string hex, bool option, int length)
        {
            int
                position,
                index,
                byteCount;
            bool
                even;
            byte[]
                result;
            // The parity of the length decides whether a '0' is passed ahead of the string to
            // TextBuilder.Concat, so the pair loop below sees an even count. The 131-digit
            // Secp521r1B is one string that takes this path.
            even = (LimitedStream.GetStringLength<string>(hex, 27, 18)&1)==0;
            if (!(even))
            {
                hex = TextBuilder.Concat<object, object>('0', hex, 754, 'ˬ');
            }

            position = 0;
            // Half the now-even length is the number of bytes the digits fill; it is compared with
            // the requested width below.
            byteCount = LimitedStream.GetStringLength<string>(hex, 145, 152)>>1;
            // Padding only grows the result. When length is larger, the first length minus
            // byteCount bytes are zero and position starts after them; otherwise the array is
            // exactly byteCount long and writing starts at index 0.
            if (length>byteCount)
            {
                result = new byte[length];
                // The loop leaves position at length minus byteCount, the first index that the
                // digit pairs write to.
                for (position = 0; position<length-byteCount; position++)
                {
                    result[position] = 0;
                }

            }
            else
            {
                // No truncation happens here: when length is smaller than byteCount or 0, the
                // array takes byteCount bytes. Order and Seed come through this branch, since
                // Configure decodes them with width 0.
                result = new byte[byteCount];
            }

            // The loop runs over hex.Length, which is even after the adjustment above. Each
            // two-character slice comes from MelmeTro.SmtpOps.Core.SafeSubstring and is parsed by
            // CertificateCodec.ParseHexLong.
            for (index = 0; index<hex.Length; index += 2)
            {
                // The cast keeps the low 8 bits of the parsed value, which is enough for a
                // two-digit pair.
                result[position++] = (byte)CertificateCodec.ParseHexLong(MelmeTro.SmtpOps.Core.SafeSubstring<string>(hex, index, 2, 627, 'ɏ'));
            }

            return (result);
        }

        /// <summary>
        /// Counts the significant bits of a most-significant-first byte array. Leading zero bytes
        /// are skipped, each byte after the top one adds 8, and the top byte adds its own bit
        /// count. For {0x00, 0x01, 0xFF}, offset stops at 1, bits = (3-1-1)*8 = 8, the top byte
        /// 0x01 adds 1, and the result is 9. An all-zero array gives 0.
        /// </summary>
        public static int BitLength(byte[] data)
        {
            int
                count,
                offset,
                topByte,
                bits,
                result;
            bool
                empty;
            // Null and empty inputs return 0 before any indexing.
            empty = data==null||data.Length==0;
            if (empty)
            {
                result = 0;
            }
            else
            {
                count = data.Length;
                offset = 0;
                // offset stops at the last byte even when that byte is zero, so data[offset] below
                // is always in range.
                while (offset<count-1&&data[offset]==0)
                {
                    offset++;
                }

                // The mask keeps the byte's unsigned value as an int.
                topByte = data[offset]&255;
                // Each byte after the top one contributes a full 8 bits.
                bits = (count-offset-1)<<3;
                // Shifting the top byte right until it reaches 0 counts its highest set bit plus
                // one: 0xDB takes 8 shifts, 0x7F takes 7 and 0x01 takes 1.
                while (topByte>0)
                {
                    bits++;
                    topByte >>= 1;
                }

                result = bits;
            }
            return result;
        }

        /// <summary>
        /// Shared zero-length array passed by Configure case 80. Its emptiness is what makes
        /// SetPoint reset the four integers.
        /// </summary>
        private static byte[] emptyPrime = new byte[0];

        /// <summary>
        /// Static named instance built with the eight-argument constructor, each array produced by
        /// CertificateCodec.TransformBytesWithKey over CertificateCodec.EncodeDefault output. It is
        /// initialised once, when the class is first used. The constructor leaves Stage and
        /// SelectedCurveId at 24576, so IsValid reports false for it unless a caller changes its
        /// state. As a public mutable field, any code can replace or alter it.
        /// </summary>
        public static EcCurve2 Secp256r1 = new EcCurve2(CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), "secp256r1");

        /// <summary>
        /// Built the same way as Secp256r1; only the name string differs, and nothing in the class
        /// ties that name to Configure's id numbering.
        /// </summary>
        public static EcCurve2 Secp384r1 = new EcCurve2(CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), "secp384r1");

        /// <summary>
        /// Like the two above, this object is separate from any instance SelectCurve fills, so
        /// selecting id 2 on another instance does not touch it.
        /// </summary>
        public static EcCurve2 Secp521r1 = new EcCurve2(CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault("")), "secp521r1");

        /// <summary>
        /// Shared by Configure cases 78 and 79. Its 28 digits give 14 bytes, which sets the padding
        /// width for both curves' A, B and generator strings.
        /// </summary>
        private static string Secp112Prime = "DB7C2ABF62E35E668076BEAD208B";

        /// <summary>
        /// Shared by ids 5 and 6. Its 32 digits give a 16-byte Prime, so the A, B and generator
        /// arrays for both curves are 16 bytes.
        /// </summary>
        private static string Secp128Prime = "FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFF";

        /// <summary>
        /// Installed as the prime by Configure cases 7 and 9 alike; its 40 digits give a 20-byte
        /// Prime.
        /// </summary>
        private static string Secp160k1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC73";

        /// <summary>
        /// Used only by case 8, through SetPoint.
        /// </summary>
        private static string Secp160r1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7FFFFFFF";

        /// <summary>
        /// Used by case 10 through SetPoint rather than through ApplyCurveId. Its 48 digits give
        /// the 24-byte width for that curve's A, B and generator.
        /// </summary>
        private static string Secp192k1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFEE37";

        /// <summary>
        /// P192Prime through P521Prime are not named in Configure. They are reached only through
        /// ApplyCurveId ids 24833 to 24837, from cases 11, 13, 0, 1 and 2.
        /// </summary>
        private static string P192Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFF";

        private static string Secp224k1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFE56D";

        private static string P224Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF000000000000000000000001";

        private static string Secp256k1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFC2F";

        private static string P256Prime = "FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF";

        private static string P384Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFF";

        private static string P521Prime = "1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";

        /// <summary>
        /// Sect163Polynomial through Sect571Polynomial are reached through ApplyCurveId ids 24838
        /// to 24842, each under stage 24578, so SetPoint also runs Cd.C. This one has 42 digits (21
        /// bytes) and serves ids 19, 20 and 21.
        /// </summary>
        private static string Sect163Polynomial = "0800000000000000000000000000000000000000C9";

        private static string Sect233Polynomial = "020000000000000000000000000000000000000004000000000000000001";

        private static string Sect283Polynomial = "0800000000000000000000000000000000000000000000000000000000000000000010A1";

        private static string Sect409Polynomial = "02000000000000000000000000000000000000000000000000000000000000000000000000000000008000000000000000000001";

        private static string Sect571Polynomial = "080000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000425";

        /// <summary>
        /// Coefficient and generator strings are decoded with curve.Prime.Length as their minimum
        /// width, so any with fewer digits than the prime gain leading zero bytes. These 28-digit
        /// values already match the 14-byte prime and gain none.
        /// </summary>
        public static string Secp112r1A = "DB7C2ABF62E35E668076BEAD2088";

        public static string Secp112r1B = "659EF8BA043916EEDE8911702B22";

        public static string Secp112r1Order = "DB7C2ABF62E35E7628DFAC6561C5";

        public static string Secp112r1Gx = "09487239995A5EE76B55F9C2F098";

        public static string Secp112r1Gy = "A89CE5AF8724C0A23E0E0FF77500";

        /// <summary>
        /// Seed strings are decoded with width 0, so each keeps its own length; this one has 40
        /// digits and gives 20 bytes.
        /// </summary>
        public static string Secp112r1Seed = "00F50B028E4D696E676875615175290472783FB1";

        public static string Secp112r2A = "6127C24C05F38A0AAAF65C0EF02C";

        public static string Secp112r2B = "51DEF1815DB5ED74FCC34C85D709";

        public static string Secp112r2Order = "36DF0AAFD8B8D7597CA10520D04B";

        public static string Secp112r2Gx = "4BA30AB5E892B4E1649DD0928643";

        public static string Secp112r2Gy = "ADCD46F5882E3747DEF36E956E97";

        public static string Secp112r2Seed = "002757A1114D696E6768756151755316C05E0BD4";

        public static string Secp128r1A = "FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFC";

        public static string Secp128r1B = "E87579C11079F43DD824993C2CEE5ED3";

        public static string Secp128r1Order = "FFFFFFFE0000000075A30D1B9038A115";

        public static string Secp128r1Gx = "161FF7528B899B2D0C28607CA52C5B86";

        public static string Secp128r1Gy = "CF5AC8395BAFEB13C02DA292DDED7A83";

        public static string Secp128r1Seed = "000E0D4D696E6768756151750CC03A4473D03679";

        public static string Secp128r2A = "D6031998D1B3BBFEBF59CC9BBFF9AEE1";

        public static string Secp128r2B = "5EEEFCA380D02919DC2C6558BB6D8A5D";

        public static string Secp128r2Order = "3FFFFFFF7FFFFFFFBE0024720613B5A3";

        public static string Secp128r2Gx = "7B6AA5D85E572983E6FB32A7CDEBC140";

        public static string Secp128r2Gy = "27B6916A894D3AEE7106FE805FC34B44";

        public static string Secp128r2Seed = "004D696E67687561517512D8F03431FCE63B88F4";

        /// <summary>
        /// Padded to the 20-byte prime of case 7, this becomes twenty zero bytes. CurveA is
        /// therefore non-empty and passes IsValid's length check.
        /// </summary>
        public static string Secp160k1A = "00";

        public static string Secp160k1B = "07";

        /// <summary>
        /// 42 digits give 21 bytes, one more than the 20-byte prime. Order is decoded with width 0,
        /// so all 21 bytes are kept as they are.
        /// </summary>
        public static string Secp160k1Order = "0100000000000000000001B8FA16DFAB9ACA16B6B3";

        public static string Secp160k1Gx = "3B4C382CE37AA192A4019E763036F4F5DD4D7EBB";

        public static string Secp160k1Gy = "938CF935318FDCED6BC28286531733C3F03C4FEE";

        public static string Secp160r1A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7FFFFFFC";

        public static string Secp160r1B = "1C97BEFC54BD7A8B65ACF89F81D4D4ADC565FA45";

        public static string Secp160r1Order = "0100000000000000000001F4C8F927AED3CA752257";

        public static string Secp160r1Gx = "4A96B5688EF573284664698968C38BB913CBFC82";

        public static string Secp160r1Gy = "23A628553168947D59DCC912042351377AC5FB32";

        public static string Secp160r1Seed = "1053CDE42C14D696E67687561517533BF3F83345";

        public static string Secp160r2A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC70";

        public static string Secp160r2B = "B4E134D3FB59EB8BAB57274904664D5AF50388BA";

        public static string Secp160r2Order = "0100000000000000000000351EE786A818F3A1A16B";

        public static string Secp160r2Gx = "52DCB034293A117E1F4FF11B30F7199D3144CE6D";

        public static string Secp160r2Gy = "FEAFFEF2E331F296E071FA0DF9982CFEA7D43F2E";

        public static string Secp160r2Seed = "B99B99B099B323E02709A4D696E6768756151751";

        /// <summary>
        /// Decoded with width 24, the byte length of Secp192k1Prime, so this single pair gives 23
        /// zero bytes followed by the pair's value.
        /// </summary>
        public static string Secp192k1A = "00";

        public static string Secp192k1B = "03";

        public static string Secp192k1Order = "FFFFFFFFFFFFFFFFFFFFFFFE26F2FC170F69466A74DEFD8D";

        public static string Secp192k1Gx = "DB4FF10EC057E9AE26B07D0280B7F4341DA5D1B1EAE06C7D";

        public static string Secp192k1Gy = "9B2F2F6D9C5628A7844163D015BE86344082AA88D95E2F9D";

        public static string Secp192r1A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFC";

        public static string Secp192r1B = "64210519E59C80E70FA7E9AB72243049FEB8DEECC146B9B1";

        public static string Secp192r1Order = "FFFFFFFFFFFFFFFFFFFFFFFF99DEF836146BC9B1B4D22831";

        public static string Secp192r1Gx = "188DA80EB03090F67CBF20EB43A18800F4FF0AFD82FF1012";

        public static string Secp192r1Gy = "07192B95FFC8DA78631011ED6B24CDD573F977A11E794811";

        public static string Secp192r1Seed = "3045AE6FC8422F64ED579528D38120EAE12196D5";

        public static string Secp224k1A = "00";

        public static string Secp224k1B = "05";

        public static string Secp224k1Order = "010000000000000000000000000001DCE8D2EC6184CAF0A971769FB1F7";

        public static string Secp224k1Gx = "A1455B334DF099DF30FC28A169A467E9E47075A90F7E650EB6B7A45C";

        public static string Secp224k1Gy = "7E089FED7FBA344282CAFBD6F7E319F7C0B0BD59E2CA4BDB556D61A5";

        public static string Secp224r1A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFE";

        public static string Secp224r1B = "B4050A850C04B3ABF54132565044B0B7D7BFD8BA270B39432355FFB4";

        public static string Secp224r1Order = "FFFFFFFFFFFFFFFFFFFFFFFFFFFF16A2E0B8F03E13DD29455C5C2A3D";

        public static string Secp224r1Gx = "B70E0CBD6BB4BF7F321390B94A03C1D356C21122343280D6115C1D21";

        public static string Secp224r1Gy = "BD376388B5F723FB4C22DFE6CD4375A05A07476444D5819985007E34";

        public static string Secp224r1Seed = "BD71344799D5C7FCDC45B59FA3B9AB8F6A948BC5";

        public static string Secp256k1A = "00";

        public static string Secp256k1B = "07";

        public static string Secp256k1Order = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEBAAEDCE6AF48A03BBFD25E8CD0364141";

        public static string Secp256k1Gx = "79BE667EF9DCBBAC55A06295CE870B07029BFCDB2DCE28D959F2815B16F81798";

        public static string Secp256k1Gy = "483ADA7726A3C4655DA4FBFC0E1108A8FD17B448A68554199C47D08FFB10D4B8";

        public static string Secp256r1A = "FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFC";

        public static string Secp256r1B = "5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B";

        public static string Secp256r1Order = "FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551";

        public static string Secp256r1Gx = "6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296";

        public static string Secp256r1Gy = "4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5";

        public static string Secp256r1Seed = "C49D360886E704936A6678E1139D26B7819F7E90";

        public static string Secp384r1A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFC";

        public static string Secp384r1B = "B3312FA7E23EE7E4988E056BE3F82D19181D9C6EFE8141120314088F5013875AC656398D8A2ED19D2A85C8EDD3EC2AEF";

        public static string Secp384r1Order = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC7634D81F4372DDF581A0DB248B0A77AECEC196ACCC52973";

        public static string Secp384r1Gx = "AA87CA22BE8B05378EB1C71EF320AD746E1D3B628BA79B9859F741E082542A385502F25DBF55296C3A545E3872760AB7";

        public static string Secp384r1Gy = "3617DE4A96262C6F5D9E98BF9292DC29F8F41DBD289A147CE9DA3113B5F0B8C00A60B1CE1D7E819D7A431D7C90EA0E5F";

        public static string Secp384r1Seed = "A335926AA319A27A1D00896A6773A4827ACDAC73";

        public static string Secp521r1A = "1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC";

        public static string Secp521r1B = "051953EB9618E1C9A1F929A21A0B68540EEA2DA725B99B315F3B8B489918EF109E156193951EC7E937B1652C0BD3BB1BF073573DF883D2C34F1EF451FD46B503F00";

        public static string Secp521r1Order = "1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFA51868783BF2F966B7FCC0148F709A5D03BB5C9B8899C47AEBB6FB71E91386409";

        public static string Secp521r1Gx = "0C6858E06B70404E9CD9E3ECB662395B4429C648139053FB521F828AF606B4D3DBAA14B5E77EFE75928FE1DC127A2FFA8DE3348B3C1856A429BF97E7E31C2E5BD66";

        public static string Secp521r1Gy = "11839296A789A3BC0045C8A5FB42C7D1BD998F54449579B446817AFBD17273E662C97EE72995EF42640C550B9013FAD0761353C7086A272C24088BE94769FD16650";

        public static string Secp521r1Seed = "D09E8800291CB85396CC6717393284AAA0DA64BA";

        public static string Sect113r1A = "003088250CA6E7C7FE649CE85820F7";

        public static string Sect113r1B = "00E8BEE4D3E2260744188BE0E9C723";

        public static string Sect113r1Order = "0100000000000000D9CCEC8A39E56F";

        public static string Sect113r1Gx = "009D73616F35F4AB1407D73562C10F";

        public static string Sect113r1Gy = "00A52830277958EE84D1315ED31886";

        public static string Sect113r1Seed = "10E723AB14D696E6768756151756FEBF8FCB49A9";

        public static string Sect113r2A = "00689918DBEC7E5A0DD6DFC0AA55C7";

        public static string Sect113r2B = "0095E9A9EC9B297BD4BF36E059184F";

        public static string Sect113r2Order = "010000000000000108789B2496AF93";

        public static string Sect113r2Gx = "01A57A6A7B26CA5EF52FCDB8164797";

        public static string Sect113r2Gy = "00B3ADC94ED1FE674C06E695BABA1D";

        public static string Sect113r2Seed = "10C0FB15760860DEF1EEF4D696E676875615175D";

        public static string Sect131r1A = "07A11B09A76B562144418FF3FF8C2570B8";

        public static string Sect131r1B = "0217C05610884B63B9C6C7291678F9D341";

        public static string Sect131r1Order = "0400000000000000023123953A9464B54D";

        public static string Sect131r1Gx = "0081BAF91FDF9833C40F9C181343638399";

        public static string Sect131r1Gy = "078C6E7EA38C001F73C8134B1B4EF9E150";

        public static string Sect131r1Seed = "4D696E676875615175985BD3ADBADA21B43A97E2";

        public static string Sect131r2A = "03E5A88919D7CAFCBF415F07C2176573B2";

        public static string Sect131r2B = "04B8266A46C55657AC734CE38F018F2192";

        public static string Sect131r2Order = "0400000000000000016954A233049BA98F";

        public static string Sect131r2Gx = "0356DCD8F2F95031AD652D23951BB366A8";

        public static string Sect131r2Gy = "0648F06D867940A5366D9E265DE9EB240F";

        public static string Sect131r2Seed = "985BD3ADBAD4D696E676875615175A21B43A97E3";

        /// <summary>
        /// Padded to the 21 bytes of Sect163Polynomial's Prime, this gives twenty zero bytes
        /// followed by 0x01.
        /// </summary>
        public static string Sect163k1A = "01";

        public static string Sect163k1B = "01";

        public static string Sect163k1Order = "04000000000000000000020108A2E0CC0D99F8A5EF";

        public static string Sect163k1Gx = "02FE13C0537BBC11ACAA07D793DE4E6D5E5C94EEE8";

        public static string Sect163k1Gy = "0289070FB05D38FF58321F2E800536D538CCDAA3D9";

        public static string Sect163r1A = "07B6882CAAEFA84F9554FF8428BD88E246D2782AE2";

        public static string Sect163r1B = "0713612DCDDCB40AAB946BDA29CA91F73AF958AFD9";

        public static string Sect163r1Order = "03FFFFFFFFFFFFFFFFFFFF48AAB689C29CA710279B";

        public static string Sect163r1Gx = "0369979697AB43897789566789567F787A7876A654";

        public static string Sect163r1Gy = "00435EDB42EFAFB2989D51FEFCE3C80988F41FF883";

        public static string Sect163r1Seed = "24B7B137C8A14D696E6768756151756FD0DA2E5C";

        public static string Sect163r2A = "01";

        public static string Sect163r2B = "020A601907B8C953CA1481EB10512F78744A3205FD";

        public static string Sect163r2Order = "040000000000000000000292FE77E70C12A4234C33";

        public static string Sect163r2Gx = "03F0EBA16286A2D57EA0991168D4994637E8343E36";

        /// <summary>
        /// 40 digits give 20 bytes, one short of the 21-byte Prime used in case 21, so DecodeHex
        /// adds one leading zero byte.
        /// </summary>
        public static string Sect163r2Gy = "D51FBC6C71A0094FA2CDD545B11C5C0C797324F1";

        public static string Sect163r2Seed = "85E25BFE5C86226CDB12016F7553F9D0E693A268";

        public static string Sect193r1A = "0017858FEB7A98975169E171F77B4087DE098AC8A911DF7B01";

        public static string Sect193r1B = "00FDFB49BFE6C3A89FACADAA7A1E5BBC7CC1C2E5D831478814";

        public static string Sect193r1Order = "01000000000000000000000000C7F34A778F443ACC920EBA49";

        public static string Sect193r1Gx = "01F481BC5F0FF84A74AD6CDF6FDEF4BF6179625372D8C0C5E1";

        public static string Sect193r1Gy = "0025E399F2903712CCF3EA9E3A1AD17FB0B3201B6AF7CE1B05";

        public static string Sect193r1Seed = "103FAEC74D696E676875615175777FC5B191EF30";

        public static string Sect193r2A = "0163F35A5137C2CE3EA6ED8667190B0BC43ECD69977702709B";

        public static string Sect193r2B = "00C9BB9E8927D4D64C377E2AB2856A5B16E3EFB7F61D4316AE";

        public static string Sect193r2Order = "010000000000000000000000015AAB561B005413CCD4EE99D5";

        public static string Sect193r2Gx = "00D9B67D192E0367C803F39E1A7E82CA14A651350AAE617E8F";

        public static string Sect193r2Gy = "01CE94335607C304AC29E7DEFBD9CA01F596F927224CDECF6C";

        public static string Sect193r2Seed = "10B7B4D696E676875615175137C8A16FD0DA2211";

        public static string Sect233k1A = "00";

        public static string Sect233k1B = "01";

        public static string Sect233k1Order = "8000000000000000000000000000069D5BB915BCD46EFB1AD5F173ABDF";

        public static string Sect233k1Gx = "017232BA853A7E731AF129F22FF4149563A419C26BF50A4C9D6EEFAD6126";

        public static string Sect233k1Gy = "01DB537DECE819B7F70F555A67C427A8CD9BF18AEB9B56E0C11056FAE6A3";

        public static string Sect233r1A = "01";

        public static string Sect233r1B = "66647EDE6C332C7F8C0923BB58213B333B20E9CE4281FE115F7D8F90AD";

        public static string Sect233r1Order = "01000000000000000000000000000013E974E72F8A6922031D2603CFE0D7";

        public static string Sect233r1Gx = "FAC9DFCBAC8313BB2139F1BB755FEF65BC391F8B36F8F8EB7371FD558B";

        public static string Sect233r1Gy = "01006A08A41903350678E58528BEBF8A0BEFF867A7CA36716F7E01F81052";

        public static string Sect233r1Seed = "74D59FF07F6B413D0EA14B344B20A2DB049B50C3";

        public static string Sect239k1A = "00";

        public static string Sect239k1B = "01";

        public static string Sect239k1Order = "2000000000000000000000000000005A79FEC67CB6E91F1C1DA800E478A5";

        public static string Sect239k1Gx = "29A0B6A887A983E9730988A68727A8B2D126C44CC2CC7B2A6555193035DC";

        public static string Sect239k1Gy = "76310804F12E549BDB011C103089E73510ACB275FC312A5DC6B76553F0CA";

        public static string Sect283k1A = "00";

        public static string Sect283k1B = "01";

        public static string Sect283k1Order = "01FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE9AE2ED07577265DFF7F94451E061E163C61";

        public static string Sect283k1Gx = "0503213F78CA44883F1A3B8162F188E553CD265F23C1567A16876913B0C2AC2458492836";

        public static string Sect283k1Gy = "01CCDA380F1C9E318D90F95D07E5426FE87E45C0E8184698E45962364E34116177DD2259";

        public static string Sect283r1A = "01";

        public static string Sect283r1B = "027B680AC8B8596DA5A4AF8A19A0303FCA97FD7645309FA2A581485AF6263E313B79A2F5";

        public static string Sect283r1Order = "03FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEF90399660FC938A90165B042A7CEFADB307";

        public static string Sect283r1Gx = "05F939258DB7DD90E1934F8C70B0DFEC2EED25B8557EAC9C80E2E198F8CDBECD86B12053";

        public static string Sect283r1Gy = "03676854FE24141CB98FE6D4B20D02B4516FF702350EDDB0826779C813F0DF45BE8112F4";

        public static string Sect283r1Seed = "77E2B07370EB0F832A6DD5B62DFC88CD06BB84BE";

        public static string Sect409k1A = "00";

        public static string Sect409k1B = "01";

        public static string Sect409k1Order = "007FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE5F83B2D4EA20400EC4557D5ED3E3E7CA5B4B5C83B8E01E5FCF";

        public static string Sect409k1Gx = "0060F05F658F49C1AD3AB1890F7184210EFD0987E307C84C27ACCFB8F9F67CC2C460189EB5AAAA62EE222EB1B35540CFE9023746";

        public static string Sect409k1Gy = "01E369050B7C4E42ACBA1DACBF04299C3460782F918EA427E6325165E9EA10E3DA5F6C42E9C55215AA9CA27A5863EC48D8E0286B";

        public static string Sect409r1A = "01";

        public static string Sect409r1B = "0021A5C2C8EE9FEB5C4B9A753B7B476B7FD6422EF1F3DD674761FA99D6AC27C8A9A197B272822F6CD57A55AA4F50AE317B13545F";

        public static string Sect409r1Order = "010000000000000000000000000000000000000000000000000001E2AAD6A612F33307BE5FA47C3C9E052F838164CD37D9A21173";

        public static string Sect409r1Gx = "015D4860D088DDB3496B0C6064756260441CDE4AF1771D4DB01FFE5B34E59703DC255A868A1180515603AEAB60794E54BB7996A7";

        public static string Sect409r1Gy = "0061B1CFAB6BE5F32BBFA78324ED106A7636B9C5A7BD198D0158AA4F5488D08F38514F1FDF4B4F40D2181B3681C364BA0273C706";

        public static string Sect409r1Seed = "4099B5A457F9D69F79213D094C4BCD4D4262210B";

        public static string Sect571k1A = "00";

        public static string Sect571k1B = "01";

        public static string Sect571k1Order = "020000000000000000000000000000000000000000000000000000000000000000000000131850E1F19A63E4B391A8DB917F4138B630D84BE5D639381E91DEB45CFE778F637C1001";

        public static string Sect571k1Gx = "026EB7A859923FBC82189631F8103FE4AC9CA2970012D5D46024804801841CA44370958493B205E647DA304DB4CEB08CBBD1BA39494776FB988B47174DCA88C7E2945283A01C8972";

        public static string Sect571k1Gy = "0349DC807F4FBF374F4AEADE3BCA95314DD58CEC9F307A54FFC61EFC006D8A2C9D4979C0AC44AEA74FBEBBB9F772AEDCB620B01A7BA7AF1B320430C8591984F601CD4C143EF1C7A3";

        public static string Sect571r1A = "01";

        public static string Sect571r1B = "02F40E7E2221F295DE297117B7F3D62F5C6A97FFCB8CEFF1CD6BA8CE4A9A18AD84FFABBD8EFA59332BE7AD6756A66E294AFD185A78FF12AA520E4DE739BACA0C7FFEFF7F2955727A";

        public static string Sect571r1Order = "03FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE661CE18FF55987308059B186823851EC7DD9CA1161DE93D5174D66E8382E9BB2FE84E47";

        public static string Sect571r1Gx = "0303001D34B856296C16C0D40D3CD7750A93D1D2955FA80AA5F40FC8DB7B2ABDBDE53950F4C0D293CDD711A35B67FB1499AE60038614F1394ABFA3B4C850D927E1E7769C8EEC2D19";

        public static string Sect571r1Gy = "037BF27342DA639B6DCCFFFEB73D69D78C6C27A6009CBBCA1980F8533921E8A684423E43BAB08A576291AF8F461BB2A8B3531D2F0485C19B16E2F1516E23DD3C1A4827AF1B8AC15B";

        public static string Sect571r1Seed = "2AA058F73A0E33AB486B0F610410C53A7F132310";

        /// <summary>
        /// The GOST strings are grouped per parameter set. Each set's own Prime string is what
        /// SetPoint installs, and that set's A, B and generator are padded to its 32 bytes.
        /// </summary>
        public static string Gost2001TestA = "07";

        public static string Gost2001TestB = "5FBFF498AA938CE739B8E022FBAFEF40563F6E6A3472FC2A514C0CE9DAE23B7E";

        public static string Gost2001TestPrime = "8000000000000000000000000000000000000000000000000000000000000431";

        public static string Gost2001TestOrder = "8000000000000000000000000000000150FE8A1892976154C59CFC193ACCF5B3";

        public static string Gost2001TestGx = "0000000000000000000000000000000000000000000000000000000000000002";

        public static string Gost2001TestGy = "08E2A8A0E65147D4BD6316030E16D19C85C97F0A9CA267122B96ABBCEA7E8FC8";

        public static string Gost2001Set1A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94";

        /// <summary>
        /// Decodes to 32 bytes: 31 zero bytes, then the single pair.
        /// </summary>
        public static string Gost2001Set1B = "A6";

        public static string Gost2001Set1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97";

        public static string Gost2001Set1Order = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893";

        public static string Gost2001Set1Gx = "0000000000000000000000000000000000000000000000000000000000000001";

        public static string Gost2001Set1Gy = "8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14";

        public static string Gost2001Set2A = "8000000000000000000000000000000000000000000000000000000000000C96";

        public static string Gost2001Set2B = "3E1AF419A269A5F866A7D3C25C3DF80AE979259373FF2B182F49D4CE7E1BBC8B";

        public static string Gost2001Set2Prime = "8000000000000000000000000000000000000000000000000000000000000C99";

        public static string Gost2001Set2Order = "800000000000000000000000000000015F700CFFF1A624E5E497161BCC8A198F";

        public static string Gost2001Set2Gx = "0000000000000000000000000000000000000000000000000000000000000001";

        public static string Gost2001Set2Gy = "3FA8124359F96680B83D1C3EB2C070E5C545C9858D03ECFB744BF8D717717EFC";

        public static string Gost2001Set3A = "9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D7598";

        /// <summary>
        /// Two pairs, padded to 32 bytes with 30 leading zero bytes.
        /// </summary>
        public static string Gost2001Set3B = "805A";

        public static string Gost2001Set3Prime = "9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D759B";

        public static string Gost2001Set3Order = "9B9F605F5A858107AB1EC85E6B41C8AA582CA3511EDDFB74F02F3A6598980BB9";

        public static string Gost2001Set3Gx = "0000000000000000000000000000000000000000000000000000000000000000";

        public static string Gost2001Set3Gy = "41ECE55743711A8C3CBF3783CD08C0EE4D4DC440D4641A8F366E550DFDB3BB67";

        public static string Gost2001Xch1A = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94";

        public static string Gost2001Xch1B = "A6";

        public static string Gost2001Xch1Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97";

        public static string Gost2001Xch1Order = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893";

        public static string Gost2001Xch1Gx = "0000000000000000000000000000000000000000000000000000000000000001";

        public static string Gost2001Xch1Gy = "8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14";

        public static string Gost2001Xch2A = "9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D7598";

        public static string Gost2001Xch2B = "805A";

        public static string Gost2001Xch2Prime = "9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D759B";

        public static string Gost2001Xch2Order = "9B9F605F5A858107AB1EC85E6B41C8AA582CA3511EDDFB74F02F3A6598980BB9";

        public static string Gost2001Xch2Gx = "0000000000000000000000000000000000000000000000000000000000000000";

        public static string Gost2001Xch2Gy = "41ECE55743711A8C3CBF3783CD08C0EE4D4DC440D4641A8F366E550DFDB3BB67";

        /// <summary>
        /// Each Brainpool r1 and t1 curve has its own Prime string field even where the text
        /// repeats, so editing one field affects only the case that names it.
        /// </summary>
        public static string BrainpoolP160r1A = "340E7BE2A280EB74E2BE61BADA745D97E8F7C300";

        public static string BrainpoolP160r1B = "1E589A8595423412134FAA2DBDEC95C8D8675E58";

        public static string BrainpoolP160r1Prime = "E95E4A5F737059DC60DFC7AD95B3D8139515620F";

        public static string BrainpoolP160r1Order = "E95E4A5F737059DC60DF5991D45029409E60FC09";

        public static string BrainpoolP160r1Gx = "BED5AF16EA3F6A4F62938C4631EB5AF7BDBCDBC3";

        public static string BrainpoolP160r1Gy = "1667CB477A1A8EC338F94741669C976316DA6321";

        public static string BrainpoolP160t1A = "E95E4A5F737059DC60DFC7AD95B3D8139515620C";

        public static string BrainpoolP160t1B = "7A556B6DAE535B7B51ED2C4D7DAA7A0B5C55F380";

        public static string BrainpoolP160t1Prime = "E95E4A5F737059DC60DFC7AD95B3D8139515620F";

        public static string BrainpoolP160t1Order = "E95E4A5F737059DC60DF5991D45029409E60FC09";

        public static string BrainpoolP160t1Gx = "B199B13B9B34EFC1397E64BAEB05ACC265FF2378";

        public static string BrainpoolP160t1Gy = "ADD6718B7C7C1961F0991B842443772152C9E0AD";

        public static string BrainpoolP192r1A = "6A91174076B1E0E19C39C031FE8685C1CAE040E5C69A28EF";

        public static string BrainpoolP192r1B = "469A28EF7C28CCA3DC721D044F4496BCCA7EF4146FBF25C9";

        public static string BrainpoolP192r1Prime = "C302F41D932A36CDA7A3463093D18DB78FCE476DE1A86297";

        public static string BrainpoolP192r1Order = "C302F41D932A36CDA7A3462F9E9E916B5BE8F1029AC4ACC1";

        public static string BrainpoolP192r1Gx = "C0A0647EAAB6A48753B033C56CB0F0900A2F5C4853375FD6";

        public static string BrainpoolP192r1Gy = "14B690866ABD5BB88B5F4828C1490002E6773FA2FA299B8F";

        public static string BrainpoolP192t1A = "C302F41D932A36CDA7A3463093D18DB78FCE476DE1A86294";

        public static string BrainpoolP192t1B = "13D56FFAEC78681E68F9DEB43B35BEC2FB68542E27897B79";

        public static string BrainpoolP192t1Prime = "C302F41D932A36CDA7A3463093D18DB78FCE476DE1A86297";

        public static string BrainpoolP192t1Order = "C302F41D932A36CDA7A3462F9E9E916B5BE8F1029AC4ACC1";

        public static string BrainpoolP192t1Gx = "3AE9E58C82F63C30282E1FE7BBF43FA72C446AF6F4618129";

        public static string BrainpoolP192t1Gy = "097E2C5667C2223A902AB5CA449D0084B7E5B3DE7CCC01C9";

        public static string BrainpoolP224r1A = "68A5E62CA9CE6C1C299803A6C1530B514E182AD8B0042A59CAD29F43";

        public static string BrainpoolP224r1B = "2580F63CCFE44138870713B1A92369E33E2135D266DBB372386C400B";

        public static string BrainpoolP224r1Prime = "D7C134AA264366862A18302575D1D787B09F075797DA89F57EC8C0FF";

        public static string BrainpoolP224r1Order = "D7C134AA264366862A18302575D0FB98D116BC4B6DDEBCA3A5A7939F";

        public static string BrainpoolP224r1Gx = "0D9029AD2C7E5CF4340823B2A87DC68C9E4CE3174C1E6EFDEE12C07D";

        public static string BrainpoolP224r1Gy = "58AA56F772C0726F24C6B89E4ECDAC24354B9E99CAA3F6D3761402CD";

        public static string BrainpoolP224t1A = "D7C134AA264366862A18302575D1D787B09F075797DA89F57EC8C0FC";

        public static string BrainpoolP224t1B = "4B337D934104CD7BEF271BF60CED1ED20DA14C08B3BB64F18A60888D";

        public static string BrainpoolP224t1Prime = "D7C134AA264366862A18302575D1D787B09F075797DA89F57EC8C0FF";

        public static string BrainpoolP224t1Order = "D7C134AA264366862A18302575D0FB98D116BC4B6DDEBCA3A5A7939F";

        public static string BrainpoolP224t1Gx = "6AB1E344CE25FF3896424E7FFE14762ECB49F8928AC0C76029B4D580";

        public static string BrainpoolP224t1Gy = "0374E9F5143E568CD23F3F4D7C0D4B1E41C8CC0D1C6ABD5F1A46DB4C";

        public static string BrainpoolP256r1A = "7D5A0975FC2C3057EEF67530417AFFE7FB8055C126DC5C6CE94A4B44F330B5D9";

        public static string BrainpoolP256r1B = "26DC5C6CE94A4B44F330B5D9BBD77CBF958416295CF7E1CE6BCCDC18FF8C07B6";

        public static string BrainpoolP256r1Prime = "A9FB57DBA1EEA9BC3E660A909D838D726E3BF623D52620282013481D1F6E5377";

        public static string BrainpoolP256r1Order = "A9FB57DBA1EEA9BC3E660A909D838D718C397AA3B561A6F7901E0E82974856A7";

        public static string BrainpoolP256r1Gx = "8BD2AEB9CB7E57CB2C4B482FFC81B7AFB9DE27E1E3BD23C23A4453BD9ACE3262";

        public static string BrainpoolP256r1Gy = "547EF835C3DAC4FD97F8461A14611DC9C27745132DED8E545C1D54C72F046997";

        public static string BrainpoolP256t1A = "A9FB57DBA1EEA9BC3E660A909D838D726E3BF623D52620282013481D1F6E5374";

        public static string BrainpoolP256t1B = "662C61C430D84EA4FE66A7733D0B76B7BF93EBC4AF2F49256AE58101FEE92B04";

        public static string BrainpoolP256t1Prime = "A9FB57DBA1EEA9BC3E660A909D838D726E3BF623D52620282013481D1F6E5377";

        public static string BrainpoolP256t1Order = "A9FB57DBA1EEA9BC3E660A909D838D718C397AA3B561A6F7901E0E82974856A7";

        public static string BrainpoolP256t1Gx = "A3E8EB3CC1CFE7B7732213B23A656149AFA142C47AAFBC2B79A191562E1305F4";

        public static string BrainpoolP256t1Gy = "2D996C823439C56D7F7B22E14644417E69BCB6DE39D027001DABE8F35B25C9BE";

        public static string BrainpoolP320r1A = "3EE30B568FBAB0F883CCEBD46D3F3BB8A2A73513F5EB79DA66190EB085FFA9F492F375A97D860EB4";

        public static string BrainpoolP320r1B = "520883949DFDBC42D3AD198640688A6FE13F41349554B49ACC31DCCD884539816F5EB4AC8FB1F1A6";

        public static string BrainpoolP320r1Prime = "D35E472036BC4FB7E13C785ED201E065F98FCFA6F6F40DEF4F92B9EC7893EC28FCD412B1F1B32E27";

        public static string BrainpoolP320r1Order = "D35E472036BC4FB7E13C785ED201E065F98FCFA5B68F12A32D482EC7EE8658E98691555B44C59311";

        public static string BrainpoolP320r1Gx = "43BD7E9AFB53D8B85289BCC48EE5BFE6F20137D10A087EB6E7871E2A10A599C710AF8D0D39E20611";

        public static string BrainpoolP320r1Gy = "14FDD05545EC1CC8AB4093247F77275E0743FFED117182EAA9C77877AAAC6AC7D35245D1692E8EE1";

        public static string BrainpoolP320t1A = "D35E472036BC4FB7E13C785ED201E065F98FCFA6F6F40DEF4F92B9EC7893EC28FCD412B1F1B32E24";

        public static string BrainpoolP320t1B = "A7F561E038EB1ED560B3D147DB782013064C19F27ED27C6780AAF77FB8A547CEB5B4FEF422340353";

        public static string BrainpoolP320t1Prime = "D35E472036BC4FB7E13C785ED201E065F98FCFA6F6F40DEF4F92B9EC7893EC28FCD412B1F1B32E27";

        public static string BrainpoolP320t1Order = "D35E472036BC4FB7E13C785ED201E065F98FCFA5B68F12A32D482EC7EE8658E98691555B44C59311";

        public static string BrainpoolP320t1Gx = "925BE9FB01AFC6FB4D3E7D4990010F813408AB106C4F09CB7EE07868CC136FFF3357F624A21BED52";

        public static string BrainpoolP320t1Gy = "63BA3A7A27483EBF6671DBEF7ABB30EBEE084E58A0B077AD42A5A0989D1EE71B1B9BC0455FB0D2C3";

        public static string BrainpoolP384r1A = "7BC382C63D8C150C3C72080ACE05AFA0C2BEA28E4FB22787139165EFBA91F90F8AA5814A503AD4EB04A8C7DD22CE2826";

        public static string BrainpoolP384r1B = "04A8C7DD22CE28268B39B55416F0447C2FB77DE107DCD2A62E880EA53EEB62D57CB4390295DBC9943AB78696FA504C11";

        public static string BrainpoolP384r1Prime = "8CB91E82A3386D280F5D6F7E50E641DF152F7109ED5456B412B1DA197FB71123ACD3A729901D1A71874700133107EC53";

        public static string BrainpoolP384r1Order = "8CB91E82A3386D280F5D6F7E50E641DF152F7109ED5456B31F166E6CAC0425A7CF3AB6AF6B7FC3103B883202E9046565";

        public static string BrainpoolP384r1Gx = "1D1C64F068CF45FFA2A63A81B7C13F6B8847A3E77EF14FE3DB7FCAFE0CBD10E8E826E03436D646AAEF87B2E247D4AF1E";

        public static string BrainpoolP384r1Gy = "8ABE1D7520F9C2A45CB1EB8E95CFD55262B70B29FEEC5864E19C054FF99129280E4646217791811142820341263C5315";

        public static string BrainpoolP384t1A = "8CB91E82A3386D280F5D6F7E50E641DF152F7109ED5456B412B1DA197FB71123ACD3A729901D1A71874700133107EC50";

        public static string BrainpoolP384t1B = "7F519EADA7BDA81BD826DBA647910F8C4B9346ED8CCDC64E4B1ABD11756DCE1D2074AA263B88805CED70355A33B471EE";

        public static string BrainpoolP384t1Prime = "8CB91E82A3386D280F5D6F7E50E641DF152F7109ED5456B412B1DA197FB71123ACD3A729901D1A71874700133107EC53";

        public static string BrainpoolP384t1Order = "8CB91E82A3386D280F5D6F7E50E641DF152F7109ED5456B31F166E6CAC0425A7CF3AB6AF6B7FC3103B883202E9046565";

        public static string BrainpoolP384t1Gx = "18DE98B02DB9A306F2AFCD7235F72A819B80AB12EBD653172476FECD462AABFFC4FF191B946A5F54D8D0AA2F418808CC";

        public static string BrainpoolP384t1Gy = "25AB056962D30651A114AFD2755AD336747F93475B7A1FCA3B88F2B6A208CCFE469408584DC2B2912675BF5B9E582928";

        public static string BrainpoolP512r1A = "7830A3318B603B89E2327145AC234CC594CBDD8D3DF91610A83441CAEA9863BC2DED5D5AA8253AA10A2EF1C98B9AC8B57F1117A72BF2C7B9E7C1AC4D77FC94CA";

        public static string BrainpoolP512r1B = "3DF91610A83441CAEA9863BC2DED5D5AA8253AA10A2EF1C98B9AC8B57F1117A72BF2C7B9E7C1AC4D77FC94CADC083E67984050B75EBAE5DD2809BD638016F723";

        public static string BrainpoolP512r1Prime = "AADD9DB8DBE9C48B3FD4E6AE33C9FC07CB308DB3B3C9D20ED6639CCA703308717D4D9B009BC66842AECDA12AE6A380E62881FF2F2D82C68528AA6056583A48F3";

        public static string BrainpoolP512r1Order = "AADD9DB8DBE9C48B3FD4E6AE33C9FC07CB308DB3B3C9D20ED6639CCA70330870553E5C414CA92619418661197FAC10471DB1D381085DDADDB58796829CA90069";

        public static string BrainpoolP512r1Gx = "81AEE4BDD82ED9645A21322E9C4C6A9385ED9F70B5D916C1B43B62EEF4D0098EFF3B1F78E2D0D48D50D1687B93B97D5F7C6D5047406A5E688B352209BCB9F822";

        public static string BrainpoolP512r1Gy = "7DDE385D566332ECC0EABFA9CF7822FDF209F70024A57B1AA000C55B881F8111B2DCDE494A5F485E5BCA4BD88A2763AED1CA2B2FA8F0540678CD1E0F3AD80892";

        public static string BrainpoolP512t1A = "AADD9DB8DBE9C48B3FD4E6AE33C9FC07CB308DB3B3C9D20ED6639CCA703308717D4D9B009BC66842AECDA12AE6A380E62881FF2F2D82C68528AA6056583A48F0";

        public static string BrainpoolP512t1B = "7CBBBCF9441CFAB76E1890E46884EAE321F70C0BCB4981527897504BEC3E36A62BCDFA2304976540F6450085F2DAE145C22553B465763689180EA2571867423E";

        public static string BrainpoolP512t1Prime = "AADD9DB8DBE9C48B3FD4E6AE33C9FC07CB308DB3B3C9D20ED6639CCA703308717D4D9B009BC66842AECDA12AE6A380E62881FF2F2D82C68528AA6056583A48F3";

        public static string BrainpoolP512t1Order = "AADD9DB8DBE9C48B3FD4E6AE33C9FC07CB308DB3B3C9D20ED6639CCA70330870553E5C414CA92619418661197FAC10471DB1D381085DDADDB58796829CA90069";

        public static string BrainpoolP512t1Gx = "640ECE5C12788717B9C1BA06CBC2A6FEBA85842458C56DDE9DB1758D39C0313D82BA51735CDB3EA499AA77A7D6943A64F7A3F25FE26F06B51BAA2696FA9035DA";

        public static string BrainpoolP512t1Gy = "5B534BD595F5AF0FA2C892376C84ACE1BB4E3019B71634C01131159CAE03CEE9D9932184BEEF216BD71DF2DADF86A627306ECFF96DBB8BACE198B61E00F8B332";

        /// <summary>
        /// Configure case 3 sets this curve's cofactor to 8; the strings hold only A, B, prime,
        /// order and generator, with no seed.
        /// </summary>
        public static string Curve25519A = "2AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA984914A144";

        public static string Curve25519B = "7B425ED097B425ED097B425ED097B425ED097B425ED097B4260B5E9C7710C864";

        /// <summary>
        /// 64 digits give 32 bytes with top byte 0x7F, so BitLength and DecodeLength report 255.
        /// </summary>
        public static string Curve25519Prime = "7FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFED";

        public static string Curve25519Order = "1000000000000000000000000000000014DEF9DEA2F79CD65812631A5CF5D3ED";

        public static string Curve25519Gx = "2AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAD245A";

        public static string Curve25519Gy = "20AE19A1B8A086B4E01EDD2C7748D14C923D4D7E6D7C61B229E9C5A27ECED3D9";

        /// <summary>
        /// Six digits give 3 bytes, which are padded to the 56-byte Curve448 Prime with 53 leading
        /// zeros.
        /// </summary>
        public static string Curve448A = "0262A6";

        public static string Curve448B = "01";

        /// <summary>
        /// 112 digits give 56 bytes with top byte 0xFF, so BitLength reports 55*8 + 8 = 448.
        /// </summary>
        public static string Curve448Prime = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";

        public static string Curve448Order = "3FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7CCA23E9C44EDB49AED63690216CC2728DC58F552378C292AB5844F3";

        public static string Curve448Gx = "05";

        public static string Curve448Gy = "7D235D1295F5B1F66C98AB6E58326FCECBAE5D34F55545D060F75DC28DF3F6EDB8027E2346430D211312C4B150677AF76FD7223D457B5B1A";

        /// <summary>
        /// The OID arrays are public static fields, and GetOidBytes returns the instances
        /// themselves. A caller that writes into a returned array therefore changes the table for
        /// every later lookup.
        /// </summary>
        public static byte[] C2pnb163v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 1};

        public static byte[] C2pnb163v2Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 2};

        public static byte[] C2pnb163v3Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 3};

        public static byte[] C2pnb176w1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 4};

        public static byte[] C2tnb191v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 5};

        public static byte[] C2tnb191v2Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 6};

        public static byte[] C2tnb191v3Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 7};

        public static byte[] C2onb191v4Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 8};

        public static byte[] C2onb191v5Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 9};

        public static byte[] C2pnb208w1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 10};

        public static byte[] C2tnb239v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 11};

        public static byte[] C2tnb239v2Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 12};

        public static byte[] C2tnb239v3Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 13};

        public static byte[] C2onb239v4Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 14};

        public static byte[] C2onb239v5Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 15};

        public static byte[] C2pnb272w1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 16};

        public static byte[] C2pnb304w1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 17};

        public static byte[] C2tnb359v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 18};

        public static byte[] C2pnb368w1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 19};

        public static byte[] C2tnb431r1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 20};

        public static byte[] Prime192v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 1};

        public static byte[] Prime192v2Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 2};

        public static byte[] Prime192v3Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 3};

        public static byte[] Prime239v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 4};

        public static byte[] Prime239v2Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 5};

        public static byte[] Prime239v3Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 6};

        public static byte[] Prime256v1Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 7};

        /// <summary>
        /// GetOidBytes returns these arrays directly for the secp and sect ids.
        /// </summary>
        public static byte[] Secp112r1Oid = new byte[] {43, 129, 4, 0, 6};

        public static byte[] Secp112r2Oid = new byte[] {43, 129, 4, 0, 7};

        public static byte[] Secp128r1Oid = new byte[] {43, 129, 4, 0, 28};

        public static byte[] Secp128r2Oid = new byte[] {43, 129, 4, 0, 29};

        public static byte[] Secp160k1Oid = new byte[] {43, 129, 4, 0, 9};

        public static byte[] Secp160r1Oid = new byte[] {43, 129, 4, 0, 8};

        public static byte[] Secp160r2Oid = new byte[] {43, 129, 4, 0, 30};

        public static byte[] Secp192k1Oid = new byte[] {43, 129, 4, 0, 31};

        public static byte[] Secp192r1Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 1};

        public static byte[] Secp224k1Oid = new byte[] {43, 129, 4, 0, 32};

        public static byte[] Secp224r1Oid = new byte[] {43, 129, 4, 0, 33};

        public static byte[] Secp256k1Oid = new byte[] {43, 129, 4, 0, 10};

        public static byte[] Secp256r1Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 7};

        public static byte[] Secp384r1Oid = new byte[] {43, 129, 4, 0, 34};

        public static byte[] Secp521r1Oid = new byte[] {43, 129, 4, 0, 35};

        public static byte[] Sect113r1Oid = new byte[] {43, 129, 4, 0, 4};

        public static byte[] Sect113r2Oid = new byte[] {43, 129, 4, 0, 5};

        public static byte[] Sect131r1Oid = new byte[] {43, 129, 4, 0, 22};

        public static byte[] Sect131r2Oid = new byte[] {43, 129, 4, 0, 23};

        public static byte[] Sect163k1Oid = new byte[] {43, 129, 4, 0, 1};

        public static byte[] Sect163r1Oid = new byte[] {43, 129, 4, 0, 2};

        public static byte[] Sect163r2Oid = new byte[] {43, 129, 4, 0, 15};

        public static byte[] Sect193r1Oid = new byte[] {43, 129, 4, 0, 24};

        public static byte[] Sect193r2Oid = new byte[] {43, 129, 4, 0, 25};

        public static byte[] Sect233k1Oid = new byte[] {43, 129, 4, 0, 26};

        public static byte[] Sect233r1Oid = new byte[] {43, 129, 4, 0, 27};

        public static byte[] Sect239k1Oid = new byte[] {43, 129, 4, 0, 3};

        public static byte[] Sect283k1Oid = new byte[] {43, 129, 4, 0, 16};

        public static byte[] Sect283r1Oid = new byte[] {43, 129, 4, 0, 17};

        public static byte[] Sect409k1Oid = new byte[] {43, 129, 4, 0, 36};

        public static byte[] Sect409r1Oid = new byte[] {43, 129, 4, 0, 37};

        public static byte[] Sect571k1Oid = new byte[] {43, 129, 4, 0, 38};

        public static byte[] Sect571r1Oid = new byte[] {43, 129, 4, 0, 39};

        /// <summary>
        /// Returned by GetOidBytes for ids 58 to 61; the next two serve ids 62 and 63.
        /// </summary>
        public static byte[] Gost2001TestOid = new byte[] {42, 133, 3, 2, 2, 35, 0};

        public static byte[] Gost2001Set1Oid = new byte[] {42, 133, 3, 2, 2, 35, 1};

        public static byte[] Gost2001Set2Oid = new byte[] {42, 133, 3, 2, 2, 35, 2};

        public static byte[] Gost2001Set3Oid = new byte[] {42, 133, 3, 2, 2, 35, 3};

        public static byte[] Gost2001Xch1Oid = new byte[] {42, 133, 3, 2, 2, 36, 0};

        public static byte[] Gost2001Xch2Oid = new byte[] {42, 133, 3, 2, 2, 36, 1};

        /// <summary>
        /// Returned by GetOidBytes for Brainpool ids 64 to 77, in order.
        /// </summary>
        public static byte[] BrainpoolP160r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 1};

        public static byte[] BrainpoolP160t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 2};

        public static byte[] BrainpoolP192r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 3};

        public static byte[] BrainpoolP192t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 4};

        public static byte[] BrainpoolP224r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 5};

        public static byte[] BrainpoolP224t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 6};

        public static byte[] BrainpoolP256r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 7};

        public static byte[] BrainpoolP256t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 8};

        public static byte[] BrainpoolP320r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 9};

        public static byte[] BrainpoolP320t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 10};

        public static byte[] BrainpoolP384r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 11};

        public static byte[] BrainpoolP384t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 12};

        public static byte[] BrainpoolP512r1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 13};

        public static byte[] BrainpoolP512t1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 14};

        public static byte[] AlternateCurveOid = new byte[] {1, 3, 6, 1, 4, 1, 30, 29, 1, 5, 1};

        /// <summary>
        /// Curve448Oid and Curve25519Oid are returned by GetOidBytes for ids 4 and 3 respectively.
        /// </summary>
        public static byte[] Curve448Oid = new byte[] {43, 6, 1, 4, 1, 218, 71, 15, 2};

        public static byte[] Curve25519Oid = new byte[] {43, 6, 1, 4, 1, 218, 71, 15, 1};

        public static byte[] GnuCurveOid3 = new byte[] {43, 6, 1, 4, 1, 218, 71, 15, 3};

        public static byte[] GnuCurveOid4 = new byte[] {43, 6, 1, 4, 1, 218, 71, 15, 4};

        public static byte[] EdOid100 = new byte[] {43, 101, 100};

        public static byte[] EdOid101 = new byte[] {43, 101, 101};

        public static byte[] X25519Oid = new byte[] {43, 101, 110};

        public static byte[] X448Oid = new byte[] {43, 101, 111};

        public static byte[] Ed25519Oid = new byte[] {43, 101, 112};

        public static byte[] Ed448Oid = new byte[] {43, 101, 113};

        public static byte[] EdOid114 = new byte[] {43, 101, 114};

        public static byte[] EdOid115 = new byte[] {43, 101, 115};
    }
}
