/*
 * Builds CodeDom fragments for generated script methods. Error checks and timers in the generated
 * code report through Results.Send with a variable named user, so that variable must be in scope
 * where the code runs. A timer is a tBegin/tEnd pair of DateTime locals created by the two timer
 * methods. GenerateSendTimer later subtracts that pair, so all three calls must use the same timer
 * name.
 */
using System;
using System.CodeDom;
using System.Windows.Forms;

namespace LibCommon
{
    /// <summary>
    /// Classe permettant de generer un code source cs ou vb.
    /// </summary>
    public class CodeGeneratorBase
    {

        public CodeGeneratorBase()
        {
        }

        /// <summary>
        /// Emits `if (expr.Failed()) { Results.Send(name, user, expr); return 0; }`, with both
        /// statements in the true branch. This matches the Send(string, int, ErrorResult) overload,
        /// so expr must evaluate to an ErrorResult and the generated method must return int.
        /// </summary>
        static public CodeObject GenerateError(CodeExpression expr, string name)
        {
            CodeExpression[] eArgs = new CodeExpression[0];
            CodeMethodInvokeExpression err = new CodeMethodInvokeExpression(expr, "Failed", eArgs);

            CodeExpression[] iaArgs = new CodeExpression[3];
            iaArgs[0] = new CodePrimitiveExpression(name);
            iaArgs[1] = new CodeVariableReferenceExpression("user");
            iaArgs[2] = expr;
            CodeMethodInvokeExpression sendExpr =
                new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression("Results"), "Send", iaArgs);

            return new CodeConditionStatement(err,
                new CodeExpressionStatement(sendExpr),
                new CodeMethodReturnStatement(new CodePrimitiveExpression(0)));
        }

         /// <summary>
         /// Emits only a source comment of the form "ERROR [args[0]] args[1]", so args needs at
         /// least two elements or indexing throws.
         /// </summary>
         static public CodeObject GenerateCaptureError(CodeExpression expr, object[] args)
        {
			return new CodeCommentStatement(
				new CodeComment("ERROR [" + args[0] + "] " + args[1], false)
				);
        }

        static public CodeObject GenerateTimerBegin(string name)
        {
            CodePropertyReferenceExpression right = new CodePropertyReferenceExpression(
                new CodeTypeReferenceExpression("DateTime"), "Now");
            // For name "Login" this declares `DateTime tBeginLogin = DateTime.Now;`, and
            // GenerateSendTimer reads it back by that exact name.
            return new CodeVariableDeclarationStatement("DateTime", "tBegin" + name, right);
        }

        static public CodeObject GenerateTimerEnd(string name)
        {
            CodePropertyReferenceExpression right = new CodePropertyReferenceExpression(
                new CodeTypeReferenceExpression("DateTime"), "Now");
            return new CodeVariableDeclarationStatement("DateTime", "tEnd" + name, right);
        }

        static public CodeExpression GenerateSendTimer(string name, string nameTimer)
        {
            CodeExpression[] iaArgs = new CodeExpression[3];
            iaArgs[0] = new CodePrimitiveExpression(name);
            iaArgs[1] = new CodeVariableReferenceExpression("user");
            CodeExpression[] saArgs = new CodeExpression[1];
            saArgs[0] = new CodeVariableReferenceExpression("tBegin" + nameTimer);
            // Builds tEnd<nameTimer>.Subtract(tBegin<nameTimer>), a TimeSpan, which selects the
            // TimeSpan overload of Results.Send.
            iaArgs[2] = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("tEnd" + nameTimer), "Subtract", saArgs);
            return new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression("Results"), "Send", iaArgs);
        }

        static public CodeObject GenerateProperty(CodeExpression expr, object val, string name, object [] args)
        {
            // Emits `expr.name = val;`, so val must be a value CodePrimitiveExpression can write
            // out: a string, number, bool, char or null.
            return new CodeAssignStatement(new CodePropertyReferenceExpression(expr, name),
                new CodePrimitiveExpression(val));
        }

        }
}
