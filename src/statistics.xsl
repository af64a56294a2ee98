<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/statistics">
    <html>
      <head><title>Statistics</title></head>
      <body>
        <h1>Statistics</h1>
        <table border="1">
          <tr>
            <th>Extension</th><th>Display name</th><th>Mime type</th><th>Empty</th><th>Small</th><th>Medium</th>
            <th>Large</th><th>Total count</th><th>Total size</th><th>Average size</th><th>Max size</th>
          </tr>
          <xsl:for-each select="entries/entry">
            <tr>
              <td><xsl:value-of select="@extension" /></td>
              <td><xsl:value-of select="@displayname" /></td>
              <td><xsl:value-of select="@mimetype" /></td>
              <td><xsl:value-of select="@nullcount" /></td>
              <td><xsl:value-of select="@smallcount" /></td>
              <td><xsl:value-of select="@mediumcount" /></td>
              <td><xsl:value-of select="@largecount" /></td>
              <td><xsl:value-of select="@totalcount" /></td>
              <td><xsl:value-of select="@totalbyteshumanreadable" /></td>
              <td><xsl:value-of select="@averagesizehumanreadable" /></td>
              <td><xsl:value-of select="@maxsize" /></td>
            </tr>
          </xsl:for-each>
          <tr>
            <th>Total</th><td colspan="6"></td>
            <th><xsl:value-of select="@totalcount" /></th>
            <th><xsl:value-of select="@totalbyteshumanreadable" /></th>
            <td colspan="2"></td>
          </tr>
        </table>
        <p>
          <xsl:value-of select="VersionInfo/ProductName" /> <xsl:text> </xsl:text>
          <xsl:value-of select="VersionInfo/ProductVersion" />, <xsl:value-of select="VersionInfo/CompanyName" />
        </p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
