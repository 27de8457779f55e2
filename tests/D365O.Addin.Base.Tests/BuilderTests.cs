/*
 * Checks the X++ source text that the method and class builders of D365O.Addin.Base produce, and
 * its two name helpers, by comparing whole generated strings with expected ones, so any change in
 * spacing or line endings fails a test. None of these tests needs a host. The assembly attribute
 * turns off parallel runs for every test in the assembly, because HostTests sets the static
 * service provider and model store in its constructor, and tests running side by side could
 * overwrite each other's.
 */
using System.Collections.Generic;
using D365O.Addin.Base;
using Microsoft.Dynamics.AX.Metadata.MetaModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace D365O.Addin.Base.Tests
{
    public class BuilderTests
    {
        [Fact]
        public void MethodSourceHasCommentsAttributesSignatureAndIndentedBody()
        {
            // Parameter names gain a leading underscore, a default value shows up as = 1 in the
            // signature, and the parameter comment goes into its param tag; a parameter without a
            // comment gets an empty tag.
            AXMethodBuilder builder = new AXMethodBuilder("calc",
                new List<string> { "if (_qty > 0)", "{", "return;", "}" },
                new List<AXmethodparms> { new AXmethodparms("int", "qty", "1", "The quantity."), new AXmethodparms("str", "name") })
            {
                isStatic = true,
                accessLevel = "private",
                comments = "Calculates.",
                attributes = new List<string> { "Hookable(false)", "SysObsolete" }
            };

            AxMethod axMethod = builder.GetAxMethod();

            Assert.Equal("calc", axMethod.Name);
            // Method lines use \n and are indented four spaces, with four more per open brace in
            // the body, so return; sits at twelve; both attributes share one bracket, and with no
            // return type set the signature reads void.
            Assert.Equal(
                "    /// <summary>\n    /// Calculates.\n    /// </summary>\n" +
                "    /// <param name = \"_qty\">The quantity.</param>\n    /// <param name = \"_name\"></param>\n" +
                "    [Hookable(false),\n    SysObsolete]\n" +
                "    private static void calc(int _qty = 1, str _name)\n" +
                "    {\n        if (_qty > 0)\n        {\n            return;\n        }\n    }",
                axMethod.Source);
        }

        [Fact]
        public void ParmMethodSetsAndReturnsItsVariable()
        {
            Assert.Equal(
                "    /// <summary>\n    ///  Gets or Sets the <c>vin</c> parameter.\n    /// </summary>\n" +
                "    /// <param name = \"_vin\">The value to set.</param>\n" +
                "    /// <returns>The value of the <c>vin</c> parameter.</returns>\n" +
                "    [DataMember]\n    public str parmVin(str _vin = vin)\n" +
                "    {\n        vin = _vin;\n        return vin;\n    }",
                AXMethodBuilder.CreateParmMethod("parmVin", "str", "vin"));

            // The fourth argument names the data member, which gives DataMember('VIN') instead of
            // the bare attribute.
            Assert.Contains("\n    [DataMember('VIN')]\n    public int parmSeats(int _seats = seats)\n",
                AXMethodBuilder.CreateParmMethod("parmSeats", "int", "seats", "VIN"));
        }

        [Fact]
        public void ClassDeclaresAttributesKeywordAndSortedMembersAndGetsItsMethods()
        {
            AXClassBuilder builder = new AXClassBuilder("FltContract", new List<AXClassVarDeclaration>
            {
                new AXClassVarDeclaration("str", "vin"),
                new AXClassVarDeclaration("int", "qty", "5")
            })
            {
                attributes = new List<string> { "DataContract", "[SysObsolete]" },
                isFinal = true,
                Methods = new List<AXMethodBuilder> { new AXMethodBuilder("run") }
            };

            AxClass axClass = builder.build();

            // DataContract is wrapped in brackets while [SysObsolete] is kept as given; the
            // declaration uses \r\n, the first member follows the brace on the same line, and qty
            // comes before vin, the reverse of the input order.
            Assert.Equal("[DataContract][SysObsolete]public final class FltContract\r\n{    int qty = 5;\r\n    str vin;\r\n}", axClass.Declaration);
            Assert.Equal(new AXMethodBuilder("run").build(), axClass.Methods["run"].Source);

            // An interface extension gets interface as its keyword and _Extension on both its name
            // and its declaration; with no members its body is {}.
            AXClassBuilder extension = new AXClassBuilder("FltRunnable") { isInterface = true, isExtension = true };
            AxClass extensionClass = extension.build();
            Assert.Equal("public interface FltRunnable_Extension\r\n{}", extensionClass.Declaration);
            Assert.Equal("FltRunnable_Extension", extensionClass.Name);
        }

        [Fact]
        public void NameHelpersChangeOnlyTheFirstChar()
        {
            Assert.Equal("VehicleId", D365OAddinBase.firstCharUp("vehicleId"));
            Assert.Equal("vehicleId", D365OAddinBase.firstCharLow("VehicleId"));
        }
    }
}
