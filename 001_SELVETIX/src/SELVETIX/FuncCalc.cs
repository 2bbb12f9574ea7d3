/*
 * Evaluates a text formula over named inputs and returns a double, with an error flag and a
 * message and code on failure. Inputs are NamesClass variables held as TParam entries, plus named
 * sub-formulas held as TSParam entries that the string evaluation reads in place of their names.
 * After the formula or its inputs change, GetFuncResult first evaluates by rewriting the string:
 * function calls, then parentheses, then operators are each computed and replaced by a bracketed
 * number until one value remains. If that succeeds it builds an OperClass expression tree from the
 * same text, and later calls evaluate the tree instead. Methods that change or evaluate the
 * formula lock on the instance, and the most recent failure is left in LastError and
 * LastErrorCode.
 */
using System;
using System.Collections.Generic;
using OpenNETCF;

namespace SELVETIX
{
    /// <summary>
    /// The private evaluation helpers are reached only from GetFuncResult, inside its lock, either
    /// directly or through recursion. They report failures by writing LastError and LastErrorCode
    /// directly.
    /// </summary>
    public class FuncCalc
    {
        /// <summary>
        /// Holds the formula text after NoSpace. It starts as "0", so a fresh instance evaluates to
        /// zero without error.
        /// </summary>
        private String cFunction = "0";
        /// <summary>
        /// Set whenever the formula or the input list changes. While it is true, GetFuncResult uses
        /// the slower string evaluation and tries to rebuild FastCalc. It is cleared only after
        /// that evaluation succeeds.
        /// </summary>
        private bool FuncIsNew = true;

        /// <summary>
        /// TParam entries for variable inputs. A formula refers to them by TParam.name. DelParam
        /// renames the remaining entries D1, D2 and so on by position, so a name follows its slot
        /// in the list, not the variable.
        /// </summary>
        private System.Collections.ArrayList IOParams = new System.Collections.ArrayList();
        /// <summary>
        /// TSParam entries that map a name to another formula string. ParamSelect evaluates that
        /// string wherever the name appears as an operand.
        /// </summary>
        private System.Collections.ArrayList IOStringParams = new System.Collections.ArrayList(); 
        /// <summary>
        /// Compared by reference in TParam.Error. An input bound to this same NamesClass never
        /// reports its state as an error.
        /// </summary>
        public SELVETIX.Variables.NamesClass Parent = null; // зацикливание. Не присваивать проекту.

        /// <summary>
        /// Expression tree built from Function after a successful string evaluation. GetFuncResult
        /// uses it while FuncIsNew is false.
        /// </summary>
        private OperClass FastCalc = null;

        /// <summary>
        /// Text of the most recent failure, written by the evaluation helpers and by
        /// OperClass.Error. It is never cleared on success, so it only means something when a call
        /// has reported err.
        /// </summary>
        public string LastError="";
        /// <summary>
        /// Numeric code of the most recent failure: parameter states such as 1, 3, 99, 254 and 255;
        /// 100 to 108 for formula errors found during string evaluation; 154 for an exception in
        /// GetFuncResult. Some paths set only LastError, so the code can still hold an earlier
        /// value.
        /// </summary>
        public byte LastErrorCode = 0;

        /// <summary>
        /// Reading returns the normalized text, not what was assigned. For example, assigning " D1
        /// &amp;&amp; D2 " stores "D1&amp;D2".
        /// </summary>
        public string Function
        {
            get { return this.cFunction; }
            set
            {
                // Normalizing before the comparison means an edit that only changes spacing,
                // underscores or doubled ampersands keeps the existing tree and does not force a
                // new string evaluation.
                NoSpace(ref value);
                if (value != this.cFunction)
                {
                    lock (this)
                    {
                        this.cFunction = value;
                        this.FuncIsNew = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only ParamSelect sets UsedByFunc, and only during string evaluation. After clearing, the
        /// flags therefore show which inputs the next string evaluation read; evaluating through
        /// FastCalc leaves them unchanged.
        /// </summary>
        public void ClrUsedParamsFlag()
        {
            lock (this)
            {
                for (int i = 0; i < this.IOParams.Count; ++i) ((TParam)this.IOParams[i]).UsedByFunc = false;
            }
        }

        /// <summary>
        /// Appends an input without checking for a duplicate name; ParamSelect and OperClass both
        /// use the first entry whose name matches. Marks the formula for rebuild because the tree
        /// holds direct TParam references.
        /// </summary>
        public void AddParam(string name,SELVETIX.Variables.NamesClass val)
        {
            lock (this)
            {
                this.IOParams.Add(new TParam(this, name,val));
                this.FuncIsNew = true;
            }
        }

        /// <summary>
        /// Removes the input at a zero-based position. The removed TParam loses its variable first,
        /// so anything still holding it sees error 255 and value 0 from then on.
        /// </summary>
        public void DelParam(int index)
        {
            lock (this)
            {
                // An index at or past Count is ignored and leaves the formula unmarked.
                if (index >= this.IOParams.Count) return;

                ((TParam)this.IOParams[index]).Var = null;
                this.IOParams.RemoveAt(index);
                this.IOParams.TrimToSize();
                // Renames every remaining entry to D1..Dn in list order, replacing names given to
                // AddParam. Example: with D1, D2 and D3, removing index 0 makes the old D2 become
                // D1 and the old D3 become D2, so a formula written against the old names now
                // reads different variables.
                for (int i = 1; i <= this.IOParams.Count; ++i) ((TParam)this.IOParams[i-1]).name = "D"+i.ToString();
                this.FuncIsNew = true;
            }
        }


        /// <summary>
        /// Registers a named sub-formula. The text is stored as given, without NoSpace, and no
        /// duplicate check is made; ParamSelect evaluates every matching entry and keeps the last
        /// one's value.
        /// </summary>
        public void AddParam(string name, string val)
        {
            lock (this)
            {
                this.IOStringParams.Add(new TSParam(name,val));            
                this.FuncIsNew = true;
            }

        }

        /// <summary>
        /// Drops all variable inputs and marks the formula for rebuild. Unlike DelParam, the
        /// removed TParams keep their variables.
        /// </summary>
        public void ClrParam()
        {
            lock (this)
            {
                this.IOParams.Clear();
                this.IOParams.TrimToSize();
                this.FuncIsNew = true;
            }
        }

        /// <summary>
        /// Drops all sub-formulas without setting FuncIsNew. The tree never looks them up, so a
        /// formula that named one fails with code 100 only the next time it goes through string
        /// evaluation.
        /// </summary>
        public void ClrStringParam()
        {
            lock (this)
            {
                this.IOStringParams.Clear();
            }
        }

        /// <summary>
        /// Returns the formula's value and sets err on any failure; the returned number is then not
        /// meaningful and the reason is in LastError.
        /// </summary>
        public double GetFuncResult(out bool err)
        {
            double Res = 0;
            byte Code = 0;
            err = false;

            try
            {
                lock (this)
                {
                    // An empty formula returns 0 with err false and leaves FuncIsNew and FastCalc
                    // as they are.
                    if (this.Function.Length == 0) return 0;
                    // First call after a change evaluates by string rewriting, which also produces
                    // the detailed messages. The tree is built from the same normalized text and
                    // the flag is cleared only on success. After a failure, every following call
                    // repeats the string evaluation until one succeeds.
                    if (this.FuncIsNew)
                    {
                        this.CalculateFunc(this.Function, out Res, out err);
                        if (!err)
                        {
                            this.FastCalc = new OperClass(this, this.Function);
                            this.FuncIsNew = false;
                        }
                    }
                    else if (this.FastCalc != null)
                    {
                        // Error is read before Value because it walks the tree's inputs and writes
                        // LastError for the first failing one. State 6 is accepted like 0, the
                        // same as in ParamSelect.
                        Code = this.FastCalc.Error;

                        switch (Code)
                        {
                            case 0: break;
                            case 6: break;
                            default:
                                err = true;
                                return Res;
                        }

                        // Value evaluates the whole tree on each call. A grad node inside it also
                        // records one new sample per call.
                        Res = this.FastCalc.Value;
                    }
                }
            }
            catch
            {
                // An exception from either evaluation path ends here. LastError is not set on this
                // path and keeps whatever it held before.
                LastErrorCode = 154;                
                err = true;
                Res = 0;
            }
            return Res;
        }

        /// <summary>
        /// Normalizes a formula in place: trims it, deletes every space and underscore, then
        /// shortens each run of ampersands to a single one. Example: " a_1 &amp;&amp; b " becomes
        /// "a1&amp;b".
        /// </summary>
        private void NoSpace(ref String Str)
        {
            Str = Str.Trim();            
            for (int i = 0; i < Str.Length; ++i)
                if (Str[i] == ' ' || Str[i] == '_')
                {
                    Str = Str.Remove(i, 1);
                    // Stepping back one keeps the index on the character that slid into the
                    // removed slot, so consecutive spaces or underscores are all removed.
                    i--;
                }
            if (Str.Length > 0)
            {
                // The same step-back makes "&&&" collapse to "&", because the pair at that index
                // is checked again after each removal.
                for (int i = 0; i < Str.Length - 1; ++i)
                    if (Str[i] == '&' && Str[i + 1] == '&')
                    {
                        Str = Str.Remove(i, 1);
                        i--;
                    }
            }
        }

        /// <summary>
        /// Turns one operand into a number. An operand can be a literal, an input name with an
        /// optional prefix, or a sub-formula name, and a leading minus is allowed on names. Fails
        /// with the input's own state code, or with code 100 when nothing matches.
        /// </summary>
        private void ParamSelect(String Param, out double x, out bool err)
        {
            x = 0;
            int IsError = 0;
            bool isNeg = false;
            err = false;
            // An empty operand, such as an empty sub-formula text, yields 0 without error.
            if (Param == "")
            {
                x = 0;
                return;
            }            
            // InsertdoubleToStr writes values back wrapped in square brackets. Stripping the
            // brackets lets "[-2.000000000]" parse as a number.
            if (Param.Length > 1 && Param[0] == '[' && Param[Param.Length - 1] == ']')
            {
                Param = Param.Substring(1, Param.Length - 2);
            }

            try
            {
                // Convert.ToSingle parses at single precision, about seven significant digits,
                // using the current culture's number format. That is the same format
                // InsertdoubleToStr writes with, so written-back values parse again.
                x = Convert.ToSingle(Param);
            }
            catch
            {
                IsError = 2;
                x = 0;
            }

            // A leading minus is split off only when the text is not a number, so "-D1" looks up
            // D1 and negates its value.
            if( IsError != 0 && Param.Length>1 && Param[0]=='-')
            {
                isNeg = true;
                Param = Param.Substring(1,Param.Length-1);
            }
            

            if (IsError != 0)
            {
                string preOperator = "";
                string str = Param;
                // Prefix forms are "grad" plus three characters then a name (texts longer than 8),
                // or dts, dtm or dth then a name (texts longer than 4). The cut is made whether or
                // not a prefix matched, so a longer name is looked up without its first seven or
                // three characters. Example: "grad005D1" looks up D1 with grad, and "dtsD1" looks
                // up D1 with dts.
                if (Param.Length > 8)
                {
                    str = Param.Substring(0, 4);
                    if (str == "grad") preOperator = "grad";
                    str = Param.Substring(7, Param.Length - 7);
                }
                else if(Param.Length >4)
                {
                    str = Param.Substring(0, 3);
                    if (str == "dts") preOperator = "dts";
                    if (str == "dtm") preOperator = "dtm";
                    if (str == "dth") preOperator = "dth";
                    str = Param.Substring(3, Param.Length - 3);
                }

                // Only the first input with a matching name is used, because every branch inside
                // the match returns.
                if (this.IOParams.Count > 0)
                    foreach (TParam T in this.IOParams)
                    {
                        if (T.name == str)
                        {
                            // A failing input stops the whole evaluation with a message built from
                            // its state. States 0 and 6 both count as usable.
                            if (T.Error != 0 && T.Error != 6)
                            {
                                LastError = "Ошибка параметра " + T.name + "-" + T.RealName + ": ";
                                LastErrorCode = T.Error;
                                switch (LastErrorCode)
                                {
                                    case 1:
                                        LastError += "-AL- (выход значения канала за диапазон)";
                                        break;
                                    case 3:
                                        LastError += "обрыв датчика";
                                        break;
                                    case 99:
                                        LastError += "устройство не отвечает или удалено";
                                        break;
                                    case 254:
                                        LastError += "параметр удалён. Скорректируйте формулу.";
                                        break;
                                    case 255:
                                        LastError += "параметр недоступен";
                                        break;
                                    default:
                                        LastError += "ошибка АЦП";
                                        break;
                                }
                                x = 0;
                                err = true;
                                return;
                            }
                            IsError = 0;
                            // Marks the input as referenced; ClrUsedParamsFlag resets the mark.
                            T.UsedByFunc = true;
                            // The minus is applied only to plain values. With a prefix, isNeg is
                            // ignored, so "-dtsD1" gives the same result as "dtsD1".
                            if (preOperator == "")
                            {
                                x = T.Value;
                                if (isNeg) x = -x;
                            }
                            else
                            {
                                if (preOperator == "dts") x = T.Dts;
                                if (preOperator == "dtm") x = T.Dtm;
                                if (preOperator == "dth") x = T.Dth;
                                // During string evaluation a grad reference always contributes 0.
                                // The slope is only computed by the OperClass tree, which keeps
                                // the sample history.
                                if (preOperator == "grad") x = 0;
                            }
                            return;
                        }
                    }
            }


            // Names not found among the inputs are tried as sub-formulas. They are compared
            // against the whole operand without its minus but with any prefix characters still
            // attached.
            if (IsError != 0)
            {
                // The loop does not stop at a match, so with duplicate names every match is
                // evaluated in list order and the last one's value is kept, unless an earlier one
                // fails first.
                for (int i = 0; i < this.IOStringParams.Count; ++i)
                {
                    if (((TSParam)this.IOStringParams[i]).name == Param)
                    {
                        IsError = 0;
                        // The sub-formula is evaluated recursively every time its name appears,
                        // with its own functions, parentheses and operators.
                        this.CalculateFunc(((TSParam)this.IOStringParams[i]).Value, out x, out err);
                        if (err) return;
                        if (isNeg) x = -x;
                    }
                }
            }


            // Reached when the operand is neither a number, an input nor a sub-formula.
            if (IsError != 0)
            {
                LastErrorCode = 100;
                LastError = "Неверный параметр или переменная( " + Param + " )";
                x = 0;
                err = true;
            }
        }

        /// <summary>
        /// Replaces the inclusive span Func[StartPos..EndPos] with the value as a bracketed number,
        /// rounded to 8 decimals and written with 9. Example: in "1+sin(0)" the span 2..7 becomes
        /// "[0.000000000]", giving "1+[0.000000000]".
        /// </summary>
        private void InsertdoubleToStr(ref String Func, int StartPos, int EndPos, double Num)
        {
            Func = Func.Remove(StartPos, EndPos - StartPos + 1);
            // A minus right after '*' or '/' is folded into the value, so "2*-(1+1)" becomes
            // "2*[-2.000000000]" and the right operand stays one bracketed number.
            if (StartPos >= 2 && Func[StartPos - 1] == '-' && (Func[StartPos - 2] == '*' || Func[StartPos - 2] == '/'))
            {
                Func = Func.Remove(StartPos - 1, 1);
                --StartPos;
                Num = -Num;
            }
            Num = System.Math.Round(Num, 8);
            String NumStr = Num.ToString("F9");
            NumStr = '[' + NumStr + ']';
            Func = Func.Insert(StartPos, NumStr);
        }

        /// <summary>
        /// Finds one binary operation in a formula that has no functions or parentheses left,
        /// evaluates it, and returns its value and inclusive span for CalculateFunc to replace.
        /// Passes run in priority order: ^, then * and /, then + and -, then comparisons and logic.
        /// Each pass takes the leftmost operator of its kind, so equal priorities go left to right.
        /// Example: "1-2*3" first gives 6 for span 2..4, then "1-[6.000000000]" gives -5. IsIt
        /// stays false when no operator is found.
        /// </summary>
        private void OperatorDetectCalculate(String Func, out double Res, out int StartPos, out int EndPos, out bool IsIt, out bool err)
        {
            int a, i;
            String arg1 = "", arg2 = "";
            double arg1d = 0, arg2d = 0;
            

            StartPos = 0;
            EndPos = 0;
            Res = 0;
            IsIt = false;
            err = false;
            // Operators are looked for only from the second to the second-to-last character, so a
            // sign at either end is never an operator here. The first '^' wins, so "2^3^2" is
            // computed as (2^3)^2 = 64.
            for (a = 1; a < (Func.Length - 1); ++a)
                if (Func[a] == '^')
                {
                    IsIt = true;
                    StartPos = 0;
                    EndPos = 0;
                    i = a;
                    // Left boundary: if the operator follows ']', walk back to the matching '[';
                    // otherwise walk back until the previous character is an operator. The loop
                    // also ends when i reaches 0, because StartPos starts at 0.
                    while (StartPos != i)
                    {
                        if (Func[a - 1] == ']' && Func[i] == '[')
                        {
                            StartPos = i;
                            break;
                        }
                        else if (Func[a - 1] != ']')
                            if (Func[i - 1] == '+' || Func[i - 1] == '-' || Func[i - 1] == '*' || Func[i - 1] == '/'
                            || Func[i - 1] == '|' || Func[i - 1] == '&' || Func[i - 1] == '^')
                            {
                                StartPos = i;
                                break;
                            }
                        --i;
                    }
                    i = a;
                    // The right boundary mirrors the left one: walk to ']' when the operand is
                    // bracketed, otherwise stop before the next operator. Reaching the last
                    // character sets EndPos and ends the loop.
                    while (EndPos != i)
                    {
                        if (Func[a + 1] == '[' && Func[i] == ']')
                        {
                            EndPos = i;
                            break;
                        }
                        else if (Func[a + 1] != '[')
                            if (Func[i + 1] == '+' || Func[i + 1] == '-' || Func[i + 1] == '*' || Func[i + 1] == '/'
                            || Func[i + 1] == '|' || Func[i + 1] == '&' || Func[i + 1] == '^')
                            {
                                EndPos = i;
                                break;
                            }
                        ++i;
                        if (i == Func.Length - 1)
                            EndPos = i;
                    }

                    // Bracketed operands are taken without their brackets, so ParamSelect sees the
                    // plain number.
                    if (Func[a - 1] == ']')
                    {
                        arg1 = Func.Substring(StartPos + 1, a - StartPos - 2);

                    }
                    else arg1 = Func.Substring(StartPos, a - StartPos);
                    this.ParamSelect(arg1, out arg1d, out err);
                    if (err) return;

                    if (Func[a + 1] == '[')
                    {
                        arg2 = Func.Substring(a + 2, EndPos - a - 2);
                    }
                    else arg2 = Func.Substring(a + 1, EndPos - a);
                    this.ParamSelect(arg2, out arg2d, out err);
                    if (err) return;

                    Res = OpenNETCF.MathEx.Pow(arg1d, arg2d);
                    return;
                }

            // Multiplication and division, with no '^' left by now. The left scan also stops at
            // '+' and '-', which keeps "1-" out of the left operand in "1-2*3".
            for (a = 1; a < (Func.Length - 1); ++a)
                if (Func[a] == '*' || Func[a] == '/')
                {
                    IsIt = true;
                    StartPos = 0;
                    EndPos = 0;
                    i = a;
                    while (StartPos != i)
                    {
                        if (Func[a - 1] == ']' && Func[i] == '[')
                        {
                            StartPos = i;
                            break;
                        }
                        else if (Func[a - 1] != ']')
                            if (Func[i - 1] == '+' || Func[i - 1] == '-' || Func[i - 1] == '*' || Func[i - 1] == '/'
                            || Func[i - 1] == '|' || Func[i - 1] == '&')
                            {
                                StartPos = i;
                                break;
                            }
                        --i;
                    }
                    i = a;
                    // In the right scan, a '-' directly after the operator (i == a) is not a
                    // boundary. So "2*-3" takes "-3" as the right operand, and ParamSelect parses
                    // it as a negative number.
                    while (EndPos != i)
                    {
                        if (Func[a + 1] == '[' && Func[i] == ']')
                        {
                            EndPos = i;
                            break;
                        }
                        else if (Func[a + 1] != '[')
                            if (Func[i + 1] == '+' || (Func[i + 1] == '-' && i != a) || Func[i + 1] == '*' || Func[i + 1] == '/'
                            || Func[i + 1] == '|' || Func[i + 1] == '&')
                            {
                                EndPos = i;
                                break;
                            }
                        ++i;
                        if (i == Func.Length - 1)
                            EndPos = i;
                    }

                    if (Func[a - 1] == ']')
                    {
                        arg1 = Func.Substring(StartPos + 1, a - StartPos - 2);


                    }
                    else arg1 = Func.Substring(StartPos,a-StartPos);
                    this.ParamSelect(arg1, out arg1d, out err);
                    if (err) return;

                    if (Func[a + 1] == '[')
                    {
                        arg2 = Func.Substring(a + 2, EndPos - a - 2);

                    }
                    else arg2 = Func.Substring(a + 1, EndPos - a);
                    this.ParamSelect(arg2, out arg2d, out err);
                    if (err) return;

                    // A divisor of exactly zero is an error with code 101 on this path.
                    if (arg2d == 0 && Func[a] == '/')
                    {
                        LastErrorCode = 101;
                        LastError = "Ноль в делителе!!! Исключите вероятность деления на ноль";
                        err = true;
                        return;
                    }
                    switch (Func[a])
                    {
                        case '*':
                            Res = arg1d * arg2d;
                            break;
                        case '/':
                            Res = arg1d / arg2d;
                            break;
                    }
                    return;
                }
            // Addition and subtraction, leftmost first. The left and right scans also stop at '<',
            // '>' and '=', so in "1+2<4" only "1" and "2" are taken.
            for (a = 1; a < (Func.Length - 1); ++a)
                if (Func[a] == '+' || Func[a] == '-')
                {
                    // A sign right after '[' belongs to a written-back negative number. For
                    // example, in "[-2.000000000]+1" it is skipped so the '+' is used, with
                    // "-2.000000000" as its left operand.
                    if (!(Func[a - 1] == '['))//пользователь совсем свихнулся
                    {
                        IsIt = true;
                        StartPos = 0;
                        EndPos = 0;
                        i = a;
                        while (StartPos != i)
                        {
                            if (Func[a - 1] == ']' && Func[i] == '[')
                            {
                                StartPos = i;
                                break;
                            }
                            else if (Func[a - 1] != ']')
                                if (Func[i - 1] == '+' || Func[i - 1] == '|' || Func[i - 1] == '&' || Func[i - 1] == '-'
                                || Func[i - 1] == '<' || Func[i - 1] == '>' || Func[i - 1] == '=')
                                {
                                    StartPos = i;
                                    break;
                                }
                            --i;
                        }
                        i = a;
                        while (EndPos != i)
                        {
                            if (Func[a + 1] == '[' && Func[i] == ']')
                            {
                                EndPos = i;
                                break;
                            }
                            else if (Func[a + 1] != '[')
                                if (Func[i + 1] == '+' || Func[i + 1] == '|' || Func[i + 1] == '&' || Func[i + 1] == '-'
                                || Func[i + 1] == '<' || Func[i + 1] == '>' || Func[i + 1] == '=')
                                {
                                    EndPos = i;
                                    break;
                                }
                            ++i;
                            if (i == Func.Length - 1)
                                EndPos = i;
                        }

                        if (Func[a - 1] == ']')
                        {
                            arg1 = Func.Substring(StartPos + 1, a - StartPos - 2);

                        }
                        else arg1 = Func.Substring(StartPos, a - StartPos);
                        this.ParamSelect(arg1, out arg1d, out err);
                        if (err) return;

                        if (Func[a + 1] == '[')
                        {
                            arg2 = Func.Substring(a + 2, EndPos - a - 2);
                        }
                        else arg2 = Func.Substring(a + 1, EndPos - a);
                        this.ParamSelect(arg2, out arg2d, out err);
                        if (err) return;

                        switch (Func[a])
                        {
                            case '+':
                                Res = arg1d + arg2d;
                                break;
                            case '-':
                                Res = arg1d - arg2d;
                                break;
                        }
                        return;
                    }
                }
            // A comparison is worked out before a logic sign, whose operands are then plain values.
            for (a = 1; a < (Func.Length - 1); ++a)
                if (Func[a] == '<' || Func[a] == '>' || Func[a] == '='
                || ((Func[a] == '|' || Func[a] == '&') && Func.IndexOfAny(new char[] { '<', '>', '=' }) < 0))
                {
                    // Results are 1 or 0, and any value above 0 counts as true. Operand scans stop
                    // only at '|' or '&'. Example: "1<2|0" first turns "1<2" into [1.000000000];
                    // with no comparison sign left, the '|' then gives 1. '=' compares the two
                    // doubles exactly.
                    IsIt = true;
                    StartPos = 0;
                    EndPos = 0;
                    i = a;
                    while (StartPos != i)
                    {
                        if (Func[a - 1] == ']' && Func[i] == '[')
                        {
                            StartPos = i;
                            break;
                        }
                        else if (Func[a - 1] != ']')
                            if (Func[i - 1] == '|' || Func[i - 1] == '&')
                            {
                                StartPos = i;
                                break;
                            }
                        --i;
                    }
                    i = a;
                    while (EndPos != i)
                    {
                        if (Func[a + 1] == '[' && Func[i] == ']')
                        {
                            EndPos = i;
                            break;
                        }
                        else if (Func[a + 1] != '[')
                            if (Func[i + 1] == '|' || Func[i + 1] == '&')
                            {
                                EndPos = i;
                                break;
                            }
                        ++i;
                        if (i == Func.Length - 1)
                            EndPos = i;
                    }

                    if (Func[a - 1] == ']')
                    {
                        arg1 = Func.Substring(StartPos + 1, a - StartPos - 2);

                    }
                    else arg1 = Func.Substring(StartPos, a - StartPos);
                    this.ParamSelect(arg1, out arg1d, out err);
                    if (err) return;

                    if (Func[a + 1] == '[')
                    {
                        arg2 = Func.Substring(a + 2, EndPos - a - 2);
                    }
                    else arg2 = Func.Substring(a + 1, EndPos - a);
                    this.ParamSelect(arg2, out arg2d, out err);
                    if (err) return;

                    switch (Func[a])
                    {
                        case '|':
                            if (arg1d > 0 || arg2d > 0) Res = 1;
                            else Res = 0;
                            break;
                        case '&':
                            if (arg1d > 0 && arg2d > 0) Res = 1;
                            else Res = 0;
                            break;
                        case '<':
                            if (arg1d < arg2d) Res = 1;
                            else Res = 0;
                            break;
                        case '>':
                            if (arg1d > arg2d) Res = 1;
                            else Res = 0;
                            break;  
                        case '=':
                            if (arg1d == arg2d) Res = 1;
                            else Res = 0;
                            break;                         
                    }
                    return;
                }
        }

        /// <summary>
        /// Finds the first '(' and its matching ')' by counting depth, evaluates the text between
        /// them with CalculateFunc, and returns that value with the span of the parentheses
        /// themselves. CalculateFunc calls this only after all function calls are replaced, so
        /// these are grouping parentheses.
        /// </summary>
        private void SkobkiDetectCalculate(String Func, out double Res, out int StartPos, out int EndPos, out bool IsIt, out bool err)
        {
            StartPos = 0;
            EndPos = 0;
            Res = 0;
            IsIt = false;
            err = false;

            // The search stops before the last character, so a '(' in the last position is not
            // seen here.
            for (int a = 0; a < (Func.Length - 1); ++a)
                if (Func[a] == '(')
                {
                    IsIt = true;
                    StartPos = a;
                    int i = 0;
                    int IfOpenSkobka=1;
                    i = a;
                    // Depth starts at 1 for the '(' found, and the walk ends at the ')' that
                    // brings it back to 0; in "((1))" that is index 4. Reaching the end with depth
                    // above 0 is an error, and that path sets only LastError.
                    while (Func[i] != ')' || IfOpenSkobka != 0)
                    {
                        ++i;
                        if (Func[i] == '(') ++IfOpenSkobka;
                        if (Func[i] == ')') --IfOpenSkobka;
                        if (i >= Func.Length - 1 && IfOpenSkobka!=0)
                        {
                            LastError = "Нет закрывающей скобки";
                            err = true;
                            return;
                        }
                    }                    
                    EndPos = i;
                    // Empty "()" fails with code 102, which reports the zero-based position of the
                    // '('.
                    if (EndPos - StartPos - 1 == 0)
                    {
                        err = true;
                        LastErrorCode = 102;
                        LastError = "Скобки пусты. Позиция " + StartPos.ToString();
                        return;
                    }
                    // The inner text is a complete formula of its own, so nested parentheses are
                    // handled by recursion.
                    this.CalculateFunc(Func.Substring(StartPos + 1, EndPos - StartPos - 1), out Res, out err);

                    return;
                }
        }


        /// <summary>
        /// Finds the first position holding a known function or constant name and returns the name
        /// in res with its position. At each position, names are tried by length from one to seven
        /// characters. A match followed directly by '(' ends the search at once; otherwise a longer
        /// name at the same position may still replace it. Example: in "exp(1)" the 'e' at 0
        /// matches first, but "exp" replaces it and is followed by '('. Names are found anywhere,
        /// even inside longer words, so a lowercase 'e' that does not start "exp" is taken as the
        /// constant.
        /// </summary>
        private void FuncDetect(String Func, out int StartPos, out String res, out bool IsIt)
        {   String Mask = "";
            IsIt = false;
            res = "";
            int Lenght = Func.Length;

            StartPos = 0;
            for (int i = 0; i < Lenght; ++i)
            {
                // A match at the previous position with no '(' after it stops the loop here,
                // keeping that match and its StartPos.
                if (IsIt == true) break;

                StartPos=i;
                Mask=Func.Substring(StartPos,1);
                if(Mask=="e")
                {
                  res= "e";
                  IsIt=true;
                }
                if(Mask=="!")
                {
                  res= "!";
                  IsIt=true;
                }
                if(IsIt==true)if(Lenght - StartPos>1) if(Func[StartPos+1] == '(')break;

                if(Lenght - StartPos>1)
                {
                    Mask = Func.Substring(StartPos, 2);
                    if (Mask == "tg")
                    {
                        res = "tg";
                        IsIt = true;
                    }
                    if (Mask == "lg")
                    {
                        res = "lg";
                        IsIt = true;
                    }
                    if (Mask == "ln")
                    {
                        res = "ln";
                        IsIt = true;
                    }
                    if (Mask == "pi")
                    {
                        res = "pi";
                        IsIt = true;
                    }
                    if(IsIt)if(Lenght - StartPos>2)if(Func[StartPos+2] == '(')break;


                    if (Lenght - StartPos > 2)
                    {
                        Mask = Func.Substring(StartPos, 3);
                        if (Mask == "cos")
                        {
                            res = "cos";
                            IsIt = true;
                        }
                        if (Mask == "tgh")
                        {
                            res = "tgh";
                            IsIt = true;
                        }
                        if (Mask == "exp")
                        {
                            res = "exp";
                            IsIt = true;
                        }
                        if (Mask == "sqr")
                        {
                            res = "sqr";
                            IsIt = true;
                        }
                        if (Mask == "sin")
                        {
                            res = "sin";
                            IsIt = true;
                        }
                        if (Mask == "ctg")
                        {
                            res = "ctg";
                            IsIt = true;
                        }
                        if (Mask == "mod")
                        {
                            res = "mod";
                            IsIt = true;
                        }
                        if (Mask == "abs")
                        {
                            res = "abs";
                            IsIt = true;
                        }
                        if (Mask == "log")
                        {
                            res = "log";
                            IsIt = true;
                        }
                        if (IsIt)
                            if (Lenght - StartPos > 3)
                                if (Func[StartPos + 3] == '(')
                                    break;


                            // Each longer check runs only inside the length guard before it, so
                            // Substring never reads past the end of the text.
                            if (Lenght - StartPos > 3)
                            {
                                Mask = Func.Substring(StartPos, 4);
                                if (Mask == "cosh")
                                {
                                    res = "cosh";
                                    IsIt = true;
                                }
                                if (Mask == "sinh")
                                {
                                    res = "sinh";
                                    IsIt = true;
                                }
                                if (Mask == "sqrt")
                                {
                                    res = "sqrt";
                                    IsIt = true;
                                }
                                if (IsIt)
                                    if (Lenght - StartPos > 4)
                                        if (Func[StartPos + 4] == '(')
                                            break;


                                if (Lenght - StartPos > 4)
                                {
                                    Mask = Func.Substring(StartPos, 5);
                                    if (Mask == "round")
                                    {
                                        res = "round";
                                        IsIt = true;
                                    }
                                    if (Mask == "arctg")
                                    {
                                        res = "arctg";
                                        IsIt = true;
                                    }
                                    if (IsIt)
                                        if (Lenght - StartPos > 5)
                                            if (Func[StartPos + 5] == '(')
                                                break;

                                    if (Lenght - StartPos > 5)
                                    {
                                        Mask = Func.Substring(StartPos, 6);
                                        if (Mask == "arcsin")
                                        {
                                            res = "arcsin";
                                            IsIt = true;
                                        }
                                        if (Mask == "arccos")
                                        {
                                            res = "arccos";
                                            IsIt = true;
                                        }
                                        if (Mask == "arctgh")
                                        {
                                            res = "arctgh";
                                            IsIt = true;
                                        }
                                        if (Mask == "random")
                                        {
                                            res = "random";
                                            IsIt = true;
                                        }
                                        if (Mask == "arcctg")
                                        {
                                            res = "arcctg";
                                            IsIt = true;
                                        }
                                        if (IsIt)
                                            if (Lenght - StartPos > 6)
                                                if (Func[StartPos + 6] == '(')
                                                    break;

                                        if (Lenght - StartPos > 6)
                                        {
                                            Mask = Func.Substring(StartPos, 7);
                                            if (Mask == "arcsinh")
                                            {
                                                res = "arcsinh";
                                                IsIt = true;
                                            }
                                            if (Mask == "arccosh")
                                            {
                                                res = "arccosh";
                                                IsIt = true;
                                            }
                                            if (IsIt)
                                                if (Lenght - StartPos > 7)
                                                    if (Func[StartPos + 7] == '(')
                                                        break;
                                            // пополняемый список констант.
                                        }
                                    }
                                }
                            }
                    }

                }

            }
        }

        /// <summary>
        /// Computes the value of the name FuncDetect found at StartPos and returns EndPos, the last
        /// character to replace. pi and e are constants and cover only their own letters. Other
        /// names need "(...)" directly after them; the argument is evaluated recursively and passed
        /// to MathEx. Names FuncDetect recognises but this method does not handle, such as mod, log
        /// or random, end with code 107.
        /// </summary>
        private void StandartFuncResult(String Func, int StartPos, String Mask, out double Res, out int EndPos, out bool err)
        {
            err = false;
            int i = StartPos + 0;
            Res = 0;
            int EndsWhs, OpenSkobka;
            int IndexMask = Mask.Length;
            EndPos = StartPos + IndexMask - 1;
            double arg1 = 0; 
            if(Mask=="pi") 
            { 
                Res = OpenNETCF.MathEx.PI;
                err=false;
                return; 
            }
            if(Mask=="e") 
            { 
                Res = OpenNETCF.MathEx.E;
                err=false;
                return; 
            }

            EndPos = 0;
            // There must be room for at least '(' and one more character after the name. For
            // example, "sin(" (length 4) fails here with code 103, while "sin()" passes this check
            // and fails below with 105.
            if( i + IndexMask  >= Func.Length-1)
            {
                LastErrorCode = 103;
                LastError = "Функция " + Mask + " не имеет параметров в скобках";
                err = true;
                return;
            }
              
            // A name not followed by '(', for example "sin2", falls through to code 108 at the end
            // of the method.
            if (Func[i + IndexMask ] == '(')
            {
                OpenSkobka = 1;
                EndsWhs = i + IndexMask;
                // Uses the same depth-counting walk as SkobkiDetectCalculate. EndsWhs ends on the
                // matching ')', which becomes EndPos, so the whole call including its parentheses
                // is replaced.
                while (Func[EndsWhs] != ')' || OpenSkobka != 0)
                {
                    ++EndsWhs;
                    if (Func[EndsWhs] == '(') ++OpenSkobka;
                    if (Func[EndsWhs] == ')') --OpenSkobka;
                    if ( EndsWhs >= Func.Length-1 && OpenSkobka!=0)
                    {
                        LastErrorCode = 104;
                        LastError = "Нет закрывающей скобки";
                        err = true;
                        return;
                    }
                }
                if (EndsWhs - (i + IndexMask + 1) == 0)
                {
                    err = true;
                    LastErrorCode = 105;
                    LastError = "Функция " + Mask + " не имеет параметра в скобках. Позиция " + StartPos.ToString();
                    return;
                }
                this.CalculateFunc(Func.Substring(i + IndexMask + 1, EndsWhs - (i + IndexMask + 1)), out arg1, out err);
                if (err) return;

                EndPos = EndsWhs;

                // err is set before the chain and cleared by each handled name. If no name
                // matches, it stays true and becomes code 107 below.
                err = true;
                try
                {
                    if (Mask == "!")
                    {
                        if (arg1 > 0) Res = 0;
                        else Res = 1;
                        err = false;
                    }
                    else    
                    if (Mask == "lg")
                    {
                        Res = OpenNETCF.MathEx.Log10(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "ln")
                    {
                        Res = OpenNETCF.MathEx.Log(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "cos")
                    {
                        Res = OpenNETCF.MathEx.Cos(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "sin")
                    {
                        Res = OpenNETCF.MathEx.Sin(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "tg")
                    {
                        Res = OpenNETCF.MathEx.Tan(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "cosh")
                    {
                        Res = OpenNETCF.MathEx.Cosh(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "sinh")
                    {
                        Res = OpenNETCF.MathEx.Sinh(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "tgh")
                    {
                        Res = OpenNETCF.MathEx.Tanh(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "exp")
                    {
                        Res = OpenNETCF.MathEx.Exp(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "abs")
                    {
                        // abs goes through decimal. The explicit double-to-decimal conversion
                        // throws OverflowException for NaN, infinities or magnitudes beyond
                        // decimal's range, and the catch below reports that as code 106.
                        Res = (double)(Decimal)OpenNETCF.MathEx.Abs((decimal)arg1);
                        err = false;
                    }
                    else
                    if (Mask == "sqrt")
                    {
                        Res = OpenNETCF.MathEx.Sqrt(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "round")
                    {
                        Res = OpenNETCF.MathEx.Round(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "arctg")
                    {
                        Res = OpenNETCF.MathEx.Atan(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "arccos")
                    {
                        Res = OpenNETCF.MathEx.Acos(arg1);
                        err = false;
                    }
                    else
                    if (Mask == "arcsin")
                    {
                        Res = OpenNETCF.MathEx.Asin(arg1);
                        err = false;
                    }
                }
                
                catch (Exception e)
                {
                     err = true;
                     // Exceptions from MathEx or the conversion report code 106 with the
                     // exception's message.
                     LastErrorCode = 106;
                     LastError = "Ошибка вычисления функции " + Mask + ": " + e.Message;
                     return;
                }
                if (err)
                {
                    LastErrorCode = 107;
                    LastError = "Функция " + Mask + " программой не поддерживается. Позиция " + StartPos.ToString();
                }
                return;
            }
            LastErrorCode = 108;
            LastError = "Неизвестная константа. Позиция " + StartPos.ToString();
            err = true;
        }


        /// <summary>
        /// Evaluates a formula by rewriting it until one operand is left: all function calls are
        /// replaced by their values, then all parenthesised groups, then binary operations one at a
        /// time, and ParamSelect reads what remains. Example: "2*(1+sin(0))" becomes
        /// "2*(1+[0.000000000])", then "2*[1.000000000]", then "[2.000000000]", which reads as 2.
        /// Function arguments, group contents and sub-formulas each go through this method again.
        /// </summary>
        private void CalculateFunc(String Func,out double Res, out bool err)
        {
            err = false;
            int a;
            int b;
            bool IsIt = false;// остановка вычисления до отсутствия ф-иций
            String Mask;
            try
            {
                do
                {

                    // Function calls are replaced first, nested ones included, because
                    // StandartFuncResult evaluates each argument with a recursive CalculateFunc
                    // before the value is written back.
                    FuncDetect(Func, out a, out Mask, out IsIt);
                    if (IsIt)
                    {
                        StandartFuncResult(Func, a, Mask, out Res, out b, out err);
                        if (err)
                        {
                            return;
                        }

                        InsertdoubleToStr(ref Func, a, b, Res);
                    }
                }
                while (IsIt);
                do
                {
                    SkobkiDetectCalculate(Func, out Res, out a, out b, out IsIt, out err);
                    if (err){return; }
                    if (IsIt)
                    {
                        InsertdoubleToStr(ref Func, a, b, Res);
                    }
                }
                while (IsIt);
                // Each pass replaces exactly one operation, so a formula with three binary
                // operators takes three passes plus a final one that finds none.
                do
                {
                    OperatorDetectCalculate(Func, out Res, out a, out b, out IsIt, out err);
                    if (err){return; }
                    if (IsIt)
                    {
                        InsertdoubleToStr(ref Func, a, b, Res);
                    }
                } while (IsIt);




                // The remaining text, such as "[2.000000000]", a literal, a name or "-D1", becomes
                // the result; anything else fails with code 100.
                ParamSelect(Func, out Res, out err);

                return;
            }
            catch (Exception e)
            {
                // An unexpected exception sets only LastError, leaving LastErrorCode as it was.
                LastError = "Неизвестная ошибка. Exception " +  e.Message;
                Res = 0;
                err = true; 
            }

            
        }


        /// <summary>
        /// Binds a formula name to a NamesClass variable and exposes its value, time deltas and
        /// error state. The same instance is shared by the input list and by OperClass leaves.
        /// </summary>
        private class TParam
        {
            public FuncCalc ParentCalc;
            /// <summary>
            /// Set by ParamSelect when string evaluation reads this input, and reset by
            /// ClrUsedParamsFlag.
            /// </summary>
            public bool UsedByFunc;
            public SELVETIX.Variables.NamesClass Var=null;            

            public TParam( FuncCalc ParentCalc, string name, SELVETIX.Variables.NamesClass Var)
            {
                this.ParentCalc = ParentCalc;
                this.name = name;
                this.Var = Var;
            }

            /// <summary>
            /// Value, Dts, Dtm and Dth read the bound variable and give 0 once DelParam has cleared
            /// it.
            /// </summary>
            public double Value 
            {
                get 
                {
                    if (this.Var != null) return this.Var.pValue;
                    else return 0;                    
                }
            }

            public double Dts
            {
                get
                {
                    if (this.Var != null) return this.Var.GetDeltaSec();
                    else return 0;
                }
            }

            public double Dtm
            {
                get
                {
                    if (this.Var != null) return this.Var.GetDeltaMinutes();
                    else return 0;
                }
            }

            public double Dth
            {
                get
                {
                    if (this.Var != null) return this.Var.GetDeltaHour();
                    else return 0;
                }
            }

            /// <summary>
            /// Deletion (254) is checked first, then the Parent match, which hides the variable's
            /// own State by returning 0. A missing variable gives 255. Callers treat 0 and 6 as
            /// usable.
            /// </summary>
            public byte Error
            {
                get
                {
                    if (this.Var != null)
                    {
                        if (Var.Deleted) return 254;
                        if (this.ParentCalc.Parent!=null && this.ParentCalc.Parent == this.Var) return 0;
                        return this.Var.State;
                    }
                    else return 255;
                }
            }

            /// <summary>
            /// The variable's own name, used in error messages, with a fixed placeholder text when
            /// no variable is bound.
            /// </summary>
            public string RealName
            {
                get
                {
                    if (this.Var != null) return this.Var.Name;
                    else return "Пусто";
                }
            }

            /// <summary>
            /// The name used in formulas; DelParam rewrites it by position.
            /// </summary>
            public string name="";
        }

        /// <summary>
        /// A named formula text used as an operand during string evaluation.
        /// </summary>
        private class TSParam
        {
            public string name = "";
            public string Value = "";

            public TSParam( string name, string val)
            {
                this.name = name;
                this.Value = val;
            }
        }

        /// <summary>
        /// Expression tree for Function, built once per formula and evaluated on each later
        /// GetFuncResult call. Each node is one of: a number ("n"), an input read ("d", "dts",
        /// "dtm", "dth", "grad"), a binary operator with X1 and X2, or a function or constant with
        /// its argument in X2.
        /// </summary>
        private class OperClass
        {
            private String Operator = "";
            private OperClass X1 = null;
            private OperClass X2 = null; 
            private double X;
            private TParam Param = null;
            private FuncCalc FC = null;

            /// <summary>
            /// Samples collected by a grad node, oldest first, each holding the value and the
            /// variable's LastValTime, and capped at GradPointCount.
            /// </summary>
            private System.Collections.ArrayList GradMass = new System.Collections.ArrayList();
            private int GradPointCount = 0;

            private class GradPoint
            {
                public double Value;
                public System.DateTime Time;

                public GradPoint(double value, System.DateTime time)
                {
                    Value = value;
                    Time = time;
                }
            
            }

            /// <summary>
            /// Splits the text at its lowest-priority operator outside parentheses, scanning from
            /// the right so the rightmost one becomes this node and equal priorities group to the
            /// left: "5-3-1" becomes X1 "5-3" and X2 "1". Priorities from lowest are '|' and
            /// '&amp;', comparisons, '+' and '-', '*' and '/', then '^'. If no operator lies
            /// outside parentheses and the whole text is wrapped in them, the outer pair is dropped
            /// and the split is tried again. Any exception while building is swallowed, and the
            /// node stays as far as it got.
            /// </summary>
            public OperClass(FuncCalc FC,string Func)
            {
                this.FC = FC;
                // Depth counter counted from the right: ')' raises it and '(' lowers it, so 0
                // means outside all parentheses. It is not reset between scans; a balanced string
                // brings it back to 0 after each full scan.
                int ParCount = 0;
                
                try
                {
                    while (true)
                    {
                        // An empty piece, such as the left side of a leading minus, becomes the
                        // number 0 because X is never assigned. So "-3" builds 0 - 3.
                        if (Func.Length == 0)
                        {
                            this.Operator = "n";
                            return;
                        }
                        // понижаем приоритет работы при парности скобок

                        for (int i = Func.Length - 1; i > -1; --i)
                        {
                            if (Func[i] == ')') ++ParCount;
                            if (Func[i] == '(') --ParCount;
                            if (ParCount == 0)
                            {
                                if (Func[i] == '|' || Func[i] == '&')
                                {
                                    this.Operator += Func[i];
                                    this.X1 = new OperClass(FC, Func.Substring(0, i));
                                    this.X2 = new OperClass(FC, Func.Substring(i + 1));
                                    return;
                                }
                            }

                        }
                        // Comparisons bind tighter than the logic signs.
                        for (int i = Func.Length - 1; i > -1; --i)
                        {
                            if (Func[i] == ')') ++ParCount;
                            if (Func[i] == '(') --ParCount;
                            if (ParCount == 0)
                            {
                                if (Func[i] == '<' || Func[i] == '>' || Func[i] == '=')
                                {
                                    this.Operator += Func[i];
                                    this.X1 = new OperClass(FC, Func.Substring(0, i));
                                    this.X2 = new OperClass(FC, Func.Substring(i + 1));
                                    return;
                                }
                            }

                        }
                        // понижаем приоритет работы при парности скобок
                        for (int i = Func.Length - 1; i > -1; --i)
                        {
                            if (Func[i] == ')') ++ParCount;
                            if (Func[i] == '(') --ParCount;
                            if (ParCount == 0)
                            {
                                // A '-' right after '*' or '/' is a sign, not a subtraction.
                                // "2*-3" is therefore not split here but at '*', and its X2 "-3"
                                // is itself built as 0 - 3.
                                if (Func[i] == '+' || (Func[i] == '-' && !(i > 0 && (Func[i - 1] == '*' || Func[i - 1] == '/'))))
                                {
                                    this.Operator += Func[i];
                                    this.X1 = new OperClass(FC, Func.Substring(0, i));
                                    this.X2 = new OperClass(FC, Func.Substring(i + 1));
                                    return;
                                }
                            }

                        }
                        for (int i = Func.Length - 1; i > -1; --i)
                        {
                            if (Func[i] == ')') ++ParCount;
                            if (Func[i] == '(') --ParCount;
                            if (ParCount == 0)
                            {
                                if (Func[i] == '*' || Func[i] == '/')
                                {
                                    this.Operator += Func[i];
                                    this.X1 = new OperClass(FC, Func.Substring(0, i));
                                    this.X2 = new OperClass(FC, Func.Substring(i + 1));
                                    return;
                                }
                            }

                        }
                        for (int i = Func.Length - 1; i > -1; --i)
                        {
                            if (Func[i] == ')') ++ParCount;
                            if (Func[i] == '(') --ParCount;
                            if (ParCount == 0)
                            {
                                // The rightmost '^' becomes the root, so "2^3^2" is (2^3)^2 = 64,
                                // the same result as the string evaluation.
                                if (Func[i] == '^')
                                {
                                    this.Operator += Func[i];
                                    this.X1 = new OperClass(FC, Func.Substring(0, i));
                                    this.X2 = new OperClass(FC, Func.Substring(i + 1));
                                    return;
                                }
                            }
                        }                      

                        // Only wrapping parentheses are dropped here. Text such as "(1)*(2)" has
                        // already split at '*' above.
                        if (Func[0] == '(' && Func[Func.Length - 1] == ')')
                            Func = Func.Substring(1, Func.Length - 2);
                        else
                            break;
                    }
                    int PosInFunc;
                    String Mask;
                    bool IsIt;

                    // With no operator outside parentheses, the text is tried as a function or
                    // constant. The argument is the text between the '(' after the name and the
                    // last ')' in the string, for example "1+2" in "sin(1+2)". pi and e, or a name
                    // too short to carry an argument, get no X2.
                    FC.FuncDetect(Func, out PosInFunc, out Mask, out IsIt);
                    if (IsIt)
                    {
                        Operator = Mask;
                        if (Func.Length > PosInFunc + Mask.Length + 2)
                        {
                            if (Func[PosInFunc + Mask.Length] == '(')
                            {
                                int Par = Func.LastIndexOf(')');
                                // Without any ')' the node keeps only its name.
                                if (Par == -1) return;
                                this.X2 = new OperClass(FC, Func.Substring(PosInFunc + Mask.Length + 1, Par - PosInFunc - Mask.Length - 1));
                            }
                        }
                        return;

                    }
                
                    try
                    {
                        // Literal numbers are parsed once, at single precision, like in
                        // ParamSelect.
                        X = Convert.ToSingle(Func);
                        this.Operator = "n";
                    }
                    catch
                    {
                        this.Operator = "";
                        String prMask=Func;

                        // Uses the same prefix forms and cuts as ParamSelect. For grad, the three
                        // characters after it give the window size: "grad005D1" keeps 5 samples of
                        // D1. If they do not parse, the count is 0 and the node always yields 0.
                        if (Func.Length > 8)
                        {
                            prMask = Func.Substring(0, 4);
                            if (prMask == "grad")
                            {
                                this.Operator = "grad";
                                try
                                {
                                     this.GradPointCount=Convert.ToInt32(Func.Substring(4, 3));
                                }
                                catch
                                {
                                     this.GradPointCount=0;
                                }

                            }
                            prMask = Func.Substring(7, Func.Length - 7);
                        }
                        else
                            if(Func.Length >4)
                            {
                                prMask = Func.Substring(0, 3);
                                if (prMask == "dts") this.Operator = "dts";
                                if (prMask == "dtm") this.Operator = "dtm";
                                if (prMask == "dth") this.Operator = "dth";                           
                                prMask = Func.Substring(3, Func.Length - 3);
                            }

                        // Only the input list is searched, and the first match wins. A name
                        // matching nothing leaves Operator empty and Param null, and such a node
                        // yields 0 with no error.
                        if (FC.IOParams.Count > 0 )
                            foreach (TParam T in this.FC.IOParams)
                            {
                                if (T.name == prMask)
                                {
                                    // A prefix keeps its own Operator; only a bare name becomes
                                    // "d".
                                    if (this.Operator == "") this.Operator = "d";
                                    this.Param = T;
                                    break;
                                }
                            }
                    }
                }
                catch
                { }
                
            }

            /// <summary>
            /// Returns the first failing input state found, searching this node's own input, then
            /// X1's subtree, then X2's. A failing leaf also writes FC.LastError and LastErrorCode,
            /// so reading this property has side effects.
            /// </summary>
            public byte Error
            {
                get
                {
                    if (this.Param != null)
                    {
                        byte Code = this.Param.Error;
                        switch (Code)
                        {
                            case 0: break;
                            case 6: break;
                            default:
                                this.FC.LastError = "Ошибка параметра " + this.Param.name + "-" + this.Param.RealName + ": ";
                                this.FC.LastErrorCode = Code;
                                switch (this.FC.LastErrorCode)
                                {
                                    case 1:
                                        this.FC.LastError += "-AL- (выход значения канала за диапазон)";
                                        break;
                                    case 3:
                                        this.FC.LastError += "обрыв датчика";
                                        break;
                                    case 99:
                                        this.FC.LastError += "устройство не отвечает или удалено";
                                        break;
                                    case 254:
                                        this.FC.LastError += "параметр удалён. Скорректируйте формулу.";
                                        break;
                                    case 255:
                                        this.FC.LastError += "параметр недоступен";
                                        break;
                                    default:
                                        this.FC.LastError += "ошибка АЦП";
                                        break;
                                }
                                break;
                        }
                        return Code;
                    }
                    else
                    {
                       // A node without an input of its own reports the first failing state from
                       // X1, then from X2; a function node has only X2. A child's 6 is not passed
                       // up, so a parent returns 0 for it.
                       if (this.X1!=null)
                       {
                          byte Code = this.X1.Error;
                          switch (Code)
                          {
                              case 0: break;
                              case 6: break;
                              default:
                                  return Code;
                          }
                       }
                       if (this.X2!=null)
                       {
                          byte Code = this.X2.Error;
                          switch (Code)
                          {
                              case 0: break;
                              case 6: break;
                              default:
                                  return Code;
                          }
                       }
                    }                  
                    return 0;
                }
            }

            /// <summary>
            /// Evaluates the node recursively on every read. Comparison and logic nodes give 1 or
            /// 0, and any positive operand counts as true.
            /// </summary>
            public double Value
            {
                get
                {
                    if (this.Operator == "n") return this.X;
                    if (this.Operator == "d")
                    {
                        if (this.Param != null)
                            return this.Param.Value;
                        return 0;
                    }
                    if (this.Operator == "dts")
                    {
                        if (this.Param != null)
                            return this.Param.Dts;
                        return 0;
                    }
                    if (this.Operator == "dtm")
                    {
                        if (this.Param != null)
                            return this.Param.Dtm;
                        return 0;
                    }
                    if (this.Operator == "dth")
                    {
                        if (this.Param != null)
                            return this.Param.Dth;
                        return 0;
                    }
                    // Each read appends a sample and drops the oldest ones beyond GradPointCount,
                    // so the slope covers the last GradPointCount reads. A non-zero result needs
                    // at least two summed samples at different offsets from the oldest, so a count
                    // below 3 always gives 0.
                    if (this.Operator == "grad")
                    {
                        if (GradPointCount > 0)
                            if (this.Param != null)
                            {
                                // The sample time comes from the variable, not from the clock, so
                                // repeated reads with no new value add points at the same time.
                                this.GradMass.Add(new GradPoint(this.Param.Value, this.Param.Var.LastValTime));
                                while (this.GradMass.Count > this.GradPointCount) this.GradMass.RemoveAt(0);
                                if (this.GradMass.Count > 0)
                                {
                                    DateTime Dt0 = (this.GradMass[0] as GradPoint).Time; 
                                    double n = this.GradMass.Count - 1;
                                    double xy = 0;
                                    double x = 0;
                                    double y = 0;                                    
                                    double xx=0;
                                    bool first=true;
                                    bool haveT1=false, spread=false;
                                    double t1=0;
                                    foreach(GradPoint G in this.GradMass)
                                    {
                                        if(first) 
                                        {
                                            first=false; continue;
                                        }
                                        TimeSpan TS=G.Time.Subtract(Dt0);
                                        if (!haveT1) { t1 = TS.TotalMinutes; haveT1 = true; }
                                        else if (TS.TotalMinutes != t1) spread = true;
                                        xy += G.Value * TS.TotalMinutes;
                                        y += G.Value;
                                        x += TS.TotalMinutes;
                                        xx+=TS.TotalMinutes * TS.TotalMinutes;
                                    }


                                    // Least-squares slope of value against minutes since the
                                    // oldest point. The oldest point is skipped in the sums but n
                                    // is Count-1, so n matches the points summed. Example: points
                                    // at 1 and 2 min with values 10 and 14 give n=2, x=3, y=24,
                                    // xy=38, xx=5, so (2*38-24*3)/(2*5-9) = 4 per minute.
                                    // Fewer than two summed points, or all of them at one time: no slope.
                                    if (!spread) return 0;
                                    double Grad =(n*xy-(y*x))/(n*xx-x*x);

                                    return Grad;
                                }
                                return 0;
                            }
                        return 0;                        
                    }
                    double tmp;
                    // Binary nodes have a one-character Operator, and both children must exist.
                    if (this.X2 != null && this.X1 != null)
                        switch (this.Operator[0])
                        {
                            case '|':
                                if (this.X1.Value > 0 || this.X2.Value > 0) return 1;
                                else return 0;
                            case '&':
                                if (this.X1.Value > 0 && this.X2.Value > 0) return 1;
                                else return 0;
                            case '<':
                                if (this.X1.Value < this.X2.Value) return 1;
                                else return 0;
                            case '>':
                                if (this.X1.Value > this.X2.Value) return 1;
                                else return 0;
                            case '=':
                                if (this.X1.Value == this.X2.Value) return 1;
                                else return 0;
                            case '+':
                                return (this.X1.Value + this.X2.Value);
                            case '-':
                                return (this.X1.Value - this.X2.Value);
                            case '*':
                                return (this.X1.Value * this.X2.Value);
                            // A zero divisor gives double.MaxValue here instead of an error. The
                            // tree is only built after the string evaluation passed without code
                            // 101, so this case arises when input values change later.
                            case '/':
                                tmp = this.X2.Value;
                                if (tmp != 0) return (this.X1.Value / tmp);
                                else return double.MaxValue;
                            case '^':
                                return OpenNETCF.MathEx.Pow(this.X1.Value, this.X2.Value);
                        }

                    // Remaining cases are constants and one-argument functions.
                    double res = 0;
                    if (this.Operator == "pi")
                    {
                        res = OpenNETCF.MathEx.PI;
                        return res;
                    }
                    if (this.Operator == "e")
                    {
                        res = OpenNETCF.MathEx.E;
                        return res;
                    }
                    // Function nodes read X2. An exception from MathEx, from the decimal
                    // conversion in abs or from a child leaves res at 0. "!" gives 1 when its
                    // argument is 0 or below.
                    if (this.X2 != null)
                        try
                        {
                            if (this.Operator == "!")
                            {
                                if (this.X2.Value > 0) res = 0;
                                else res = 1;
                                return res;
                            }
                            else
                            if (this.Operator == "lg")
                            {
                                res = OpenNETCF.MathEx.Log10(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "ln")
                            {
                                res = OpenNETCF.MathEx.Log(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "cos")
                            {
                                res = OpenNETCF.MathEx.Cos(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "sin")
                            {
                                res = OpenNETCF.MathEx.Sin(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "tg")
                            {
                                res = OpenNETCF.MathEx.Tan(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "cosh")
                            {
                                res = OpenNETCF.MathEx.Cosh(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "sinh")
                            {
                                res = OpenNETCF.MathEx.Sinh(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "tgh")
                            {
                                res = OpenNETCF.MathEx.Tanh(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "exp")
                            {
                                res = OpenNETCF.MathEx.Exp(this.X2.Value);
                            }
                            else
                            if (this.Operator == "abs")
                            {
                                res = (double)(Decimal)OpenNETCF.MathEx.Abs((decimal)this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "sqrt")
                            {
                                res = OpenNETCF.MathEx.Sqrt(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "round")
                            {
                                res = OpenNETCF.MathEx.Round(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "arctg")
                            {
                                res = OpenNETCF.MathEx.Atan(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "arccos")
                            {
                                res = OpenNETCF.MathEx.Acos(this.X2.Value);
                                return res;
                            }
                            else
                            if (this.Operator == "arcsin")
                            {
                                res = OpenNETCF.MathEx.Asin(this.X2.Value);
                                return res;
                            }
                        }
                        catch
                        {
                        }
                    return res;
                }
            }
        }
    }
}
