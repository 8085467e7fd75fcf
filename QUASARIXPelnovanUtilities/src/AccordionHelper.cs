/*
 * Builds the HTML pieces of a collapsible, drag-sortable list of panels using jQuery and jQuery
 * UI. A page is assembled in order: Accordion_JS in the head, then Accordion_ULopenTag, one
 * Accordion_LI per panel, and Accordion_ULcloseTag. The parts are linked only by class names: the
 * script binds to a ul with class simulationResultsAccordion, which Accordion_ULopenTag writes,
 * and its .group style applies to each li that Accordion_LI writes.
 */
using System;
using System.Linq;

namespace QUASARIX.Pelnovan.Utilities
{
    public static class AccordionHelper
    {
        /// <summary>
        /// Returns the stylesheet and script tags for the page head. Each string argument becomes
        /// one line of the result, joined with Environment.NewLine.
        /// </summary>
        public static string Accordion_JS()
        {
            // The beforeActivate handler returns false, so jQuery UI never runs its own
            // one-open-panel switching. Instead it flips the clicked header's aria-selected state,
            // icon and classes, and slides only that panel, so several panels can be open at once
            // or all can be closed. The list can also be reordered by dragging a header anchor up
            // or down, and it is refreshed after each drop so the accordion follows the new order.
            return string.Join(Environment.NewLine,
                "    <link href=\"http://code.jquery.com/ui/1.10.2/themes/smoothness/jquery-ui.css\" rel=\"stylesheet\" type=\"text/css\">",
                "    <script src=\"http://ajax.googleapis.com/ajax/libs/jquery/1.11.1/jquery.min.js\"></script>",
                "    <script src=\"http://ajax.googleapis.com/ajax/libs/jqueryui/1.11.0/jquery-ui.min.js\"></script>",
                "    <!--the following may no longer be needed, but it is in jquery.com's current (Sept. 2015) examples, so I'm using it-->",
                "    <style>",
            "        /* IE has layout issues when sorting (see #5413) */",
                "        .group {",
                   "            zoom: 1;",
                   "        }",
            "       .boxed {",
            "          border: 1px solid blue ;",
            "       }",
            "    </style>",
                "    <script>",
                "        $(document).ready(function () {",
                "            $(\"ul.simulationResultsAccordion\").accordion({",
                "                collapsible: true,",
                "                active: 2,",
            "                heightStyle: \"content\",",
            "                beforeActivate: function (event, ui) {",
            "                    // The accordion believes a panel is being opened",
            "                    if (ui.newHeader[0]) {",
            "                        var currHeader = ui.newHeader;",
            "                        var currContent = currHeader.next('.ui-accordion-content');",
            "                        // The accordion believes a panel is being closed",
            "                    } else {",
            "                        var currHeader = ui.oldHeader;",
            "                        var currContent = currHeader.next('.ui-accordion-content');",
            "                    }",
            "                    // Since we've changed the default behavior, this detects the actual status",
            "                    var isPanelSelected = currHeader.attr('aria-selected') == 'true';",
            "",
            "                    // Toggle the panel's header",
            "                    currHeader.toggleClass('ui-corner-all', isPanelSelected).toggleClass('accordion-header-active ui-state-active ui-corner-top', !isPanelSelected).attr('aria-selected', ((!isPanelSelected).toString()));",
            "",
            "                    // Toggle the panel's icon",
            "                    currHeader.children('.ui-icon').toggleClass('ui-icon-triangle-1-e', isPanelSelected).toggleClass('ui-icon-triangle-1-s', !isPanelSelected);",
            "",
            "                    // Toggle the panel's content",
            "                    currContent.toggleClass('accordion-content-active', !isPanelSelected)",
            "                    if (isPanelSelected) { currContent.slideUp(); } else { currContent.slideDown(); }",
            "",
            "                    return false; // Cancels the default action",
            "                }",
            "",
            "            }).sortable({",
            "                axis: \"y\",",
            "                handle: \"a\",",
            "                stop: function (event, ui) {",
            "                    // IE doesn't register the blur when sorting",
            "                    // so trigger focusout handlers to remove .ui-state-focus",
            "                    ui.item.children(\"a\").triggerHandler(\"focusout\");",
            "",
            "                    // Refresh accordion to handle new order",
            "                    $(this).accordion(\"refresh\");",
            "                }",
            "            });",
                "        });",
            "    </script>");
        }

        /// <summary>
        /// The simulationResultsAccordion class is the selector the script in Accordion_JS binds
        /// to, so a list without it gets no panel behavior.
        /// </summary>
        public static string Accordion_ULopenTag()
        {
            return "<ul class=\"simulationResultsAccordion scenarios\">";
        }

        /// <summary>
        /// Wraps one panel. sHeader goes inside the anchor, which is both the clickable header and
        /// the drag handle. sBody goes inside the div that is shown or hidden. Both are inserted as
        /// raw HTML. For example, Accordion_LI("Run 1", "&lt;p&gt;x&lt;/p&gt;") yields an li of
        /// class group that holds an anchor with Run 1, followed by a div with
        /// &lt;p&gt;x&lt;/p&gt;.
        /// </summary>
        public static string Accordion_LI(string sHeader, string sBody)
        {
            // Braces inside sHeader or sBody do no harm because they are format arguments, not
            // part of the format string.
            return string.Format(
            string.Join(Environment.NewLine,
                "<li class=\"group\">",
                "<a href=\"#\">",
                "{0}",
                "</a>",
                "<div>",
                "{1}",
                "</div>",
                "<p style=\"margin-bottom:-15px\"></p>",
                "</li>"), sHeader, sBody);
        }

        /// <summary>
        /// Must follow the last Accordion_LI to close the list opened by Accordion_ULopenTag.
        /// </summary>
        public static string Accordion_ULcloseTag()
        {
            return "</ul>";
        }
    }
}
