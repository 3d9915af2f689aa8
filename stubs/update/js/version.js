/* 升级包：公共脚本 */
var siteVersion = "1.0.1";
